/*
 * Builds the SYREVAN brand with new UI, device access and culture objects on each call. It hides
 * the main context menu, product serial number and update check, then hands the UI manager and an
 * English-only culture set to BrandCommonSettings. Weld opening and connecting are enabled only
 * for the listed models. The result is a SYREVANBrand carrying the ZEXNv4 device brand.
 */
namespace LanvaVo.Services.Brandings.BrandBuilders
{
    using System.Globalization;

    using LanvaVo.Device.Parameters;
    using LanvaVo.Services.Brandings.Brands;
    using LanvaVo.Services.Brandings.DevicesAccess;
    using LanvaVo.Services.UIAccess;
    using LanvaVo.Services.UIAccess.SettingsTypes;

    /// <summary>
    /// Builds the SYREVAN brand for three MIDEREL models with English-only culture.
    /// </summary>
    public class SyrevanBrandBuilder
    {
        public IBrandType Build()
        {
            IUIAccessManager uIAccessManager = new UIAccessManager();
            IDeviceAccessManager devicesAccessManager = new StandardDeviceAccessManager();

            BrandCommonInformation brandCommonInformation = new BrandCommonInformation
            {
                Name = "SYREVAN",
                CompanyName = "Partner Three",
                ShortCompanyName = "Partner Three",
                ProductName = "SYREVAN Connect",
                Adress1 = "Sample Street 1",
                Adress2 = "Sample City 000000",
                Telefon = "+91 00000 00000",
                WWW = "https://www.partner-three.example/",
                Email = "info@partner-three.example",
                MainWindowTitle = "SYREVAN Connect",
            };

            // Everything is made visible first and three elements are then set to Hidden. Hidden
            // keeps their WPF layout space, unlike Collapsed.
            UIElementVisiblitySettings uIElementVisiblitySettings = new UIElementVisiblitySettings();
            uIElementVisiblitySettings
                .SetAllVisible()
                .SetOrChangeVisible(UIElementType.MainContextMenu, System.Windows.Visibility.Hidden)
                .SetOrChangeVisible(UIElementType.ProductSerialNumber, System.Windows.Visibility.Hidden)
                .SetOrChangeVisible(UIElementType.CheckForUpdatesFunctionality, System.Windows.Visibility.Hidden);

            // The settings are stored in the manager before it is handed to BrandCommonSettings on
            // the next statement.
            uIAccessManager.SetSettings(uIElementVisiblitySettings);

            var brandCommonSettings = new BrandCommonSettings(uIAccessManager, this.GetCultureSettings())
            {
                AccesibleWeldFileExtensions = "Zgrzewy|*.nzg;*.uhn;*.uhx;*.uhnx;*.zee;*.zee4" +
                            "|Zgrzewy|*.nzg" +
                            "|Zgrzewy|*.uhn" +
                            "|Zgrzewy|*.uhx" +
                            "|Zgrzewy|*.uhnx" +
                            "|Zgrzewy|*.zee" +
                            "|Zgrzewy|*.zee4",
            };

            // Only these three models get OpenWelds and CanConnect. This differs from the
            // ConfigureAllDevices call in the CYDAREL and Torlenia builders.
            var models = new[] { DeviceModel.ZEEN_800_MIDEREL, DeviceModel.ZEEN_2000_MIDEREL, DeviceModel.ZEEN_3000_MIDEREL };
            devicesAccessManager.Configure(models, config =>
            {
                config.OpenWelds = true;
                config.CanConnect = true;
            });

            // A one-element array: ZEXNv4 is the single device brand given to the brand object.
            var brands = new[] { DeviceBrand.ZEXNv4 };

            var brand = new SYREVANBrand(
                brandCommonInformation,
                brandCommonSettings,
                brands,
                devicesAccessManager);

            return brand;
        }

        /// <summary>
        /// The same unmodified "en" CultureInfo serves the "en" key and every other language.
        /// Default English date and time patterns apply, with no format overrides.
        /// </summary>
        private IBrandCultureInfoSettings GetCultureSettings()
        {
            var cultureSettings = new StandardBrandCultureInfoSettings();

            var eng = new CultureInfo("en");

            cultureSettings.AddCustomCultureInfoForLang("en", eng);
            cultureSettings.AddCustomCultureInfoForAllOtherLang(eng);

            return cultureSettings;
        }
    }
}
