/*
 * Builds the CYDAREL brand from fresh UI, device access and culture objects on every call. The
 * visibility map is stored in the UI access manager before that manager is passed to
 * BrandCommonSettings. Every device model may open welds and connect. No device brand is passed,
 * and English is the only culture, covering every language.
 */
namespace LanvaVo.Services.Brandings.BrandBuilders
{
    using System.Globalization;
    using System.Linq;

    using LanvaVo.Device.Parameters;
    using LanvaVo.Services.Brandings.Brands;
    using LanvaVo.Services.Brandings.DevicesAccess;
    using LanvaVo.Services.UIAccess;
    using LanvaVo.Services.UIAccess.SettingsTypes;

    /// <summary>
    /// Builds the CYDAREL brand: company details, menu visibility, the weld file dialog filter,
    /// device access and cultures.
    /// </summary>
    public class RaltaVioBrandBuilder
    {
        public IBrandType Build()
        {
            IUIAccessManager uIAccessManager = new UIAccessManager();
            IDeviceAccessManager devicesAccessManager = new StandardDeviceAccessManager();

            BrandCommonInformation brandCommonInformation = new BrandCommonInformation
            {
                Name = "CYDAREL",
                CompanyName = "Partner One GmbH",
                ShortCompanyName = "Partner One",
                ProductName = "Partner One Connection®",
                Adress1 = "Musterstraße 1",
                Adress2 = "00000 Musterstadt",
                Telefon = "+49 0000 00000",
                WWW = "http://www.partner-one.example/",
                Email = "info@partner-one.example",
                MainWindowTitle = "CYDAREL",
            };

            // Unlike the Privotec builder, which hides single language entries, this hides the
            // whole main context menu. Hidden rather than Collapsed keeps its layout space in WPF.
            UIElementVisiblitySettings uIElementVisiblitySettings = new UIElementVisiblitySettings();
            uIElementVisiblitySettings
                .SetAllVisible()
                .SetOrChangeVisible(UIElementType.MainContextMenu, System.Windows.Visibility.Hidden)
                .SetOrChangeVisible(UIElementType.ProductSerialNumber, System.Windows.Visibility.Hidden)
                .SetOrChangeVisible(UIElementType.CheckForUpdatesFunctionality, System.Windows.Visibility.Hidden);

            uIAccessManager.SetSettings(uIElementVisiblitySettings);

            // Same seven-entry description|pattern filter as the other builders, without the extra
            // *.bin pattern the Torlenia builder adds.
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

            // ConfigureAllDevices applies the lambda to every model instead of a listed subset.
            devicesAccessManager.ConfigureAllDevices(config =>
            {
                config.OpenWelds = true;
                config.CanConnect = true;
            });

            // Enumerable.Empty yields a sequence of zero DeviceBrand values. By contrast, the
            // SYREVAN builders pass ZEXNv4 and the Torlenia builder passes every enum value.
            var brand = new RaltaVio(
                brandCommonInformation,
                brandCommonSettings,
                Enumerable.Empty<DeviceBrand>(),
                devicesAccessManager);

            return brand;
        }

        /// <summary>
        /// One unmodified "en" instance is registered both for "en" and as the fallback. Its date
        /// and time patterns stay the framework defaults, unlike the Privotec overrides.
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
