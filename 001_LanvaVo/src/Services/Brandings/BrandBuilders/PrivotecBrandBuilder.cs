/*
 * Assembles an IBrandType from fixed company details and common settings. Those settings wrap a UI
 * access manager and culture settings, each made by a private helper. A device access manager is
 * opened for a fixed model list. A device brand list is added last. Build creates every part with
 * new on each call, so no state is shared between the brands it returns. The Czech culture also
 * serves as the fallback for any language without its own entry.
 */
namespace LanvaVo.Services.Brandings.BrandBuilders
{
    using System.Globalization;
    using System.Windows;
    using LanvaVo.Device.Parameters;
    using LanvaVo.Services.Brandings.Brands;
    using LanvaVo.Services.Brandings.DevicesAccess;
    using LanvaVo.Services.UIAccess;
    using LanvaVo.Services.UIAccess.SettingsTypes;

    /// <summary>
    /// Builds the Privotec brand, limited to two device models and a Czech/English culture set.
    /// </summary>
    public class PrivotecBrandBuilder
    {
        public IBrandType Build()
        {
            IDeviceAccessManager devicesAccessManager = new StandardDeviceAccessManager();

            BrandCommonInformation brandCommonInformation = new BrandCommonInformation
            {
                Name = "Privotec",
                CompanyName = "TELROREL s.r.o.",
                ShortCompanyName = "Telrorel",
                ProductName = "RalroLin",
                Adress1 = "Ukázková 1",
                Adress2 = "000 00 Exampleton",
                Telefon = "+420 000 000 000",
                WWW = "https://www.partner-two.example/",
                Email = "info@partner-two.example",
                MainWindowTitle = "RalroLin",
            };

            // The filter is written as description|pattern pairs, the layout .NET file dialog
            // filters use. The first pair joins all six extensions with ';' and is followed by one
            // pair per extension, giving 7 entries from 14 '|'-separated segments.
            BrandCommonSettings brandCommonSettings = new BrandCommonSettings(this.GetUIAccessManager(), this.GetCultureSettings())
            {
                AccesibleWeldFileExtensions = "Zgrzewy|*.nzg;*.uhn;*.uhx;*.uhnx;*.zee;*.zee4" +
                                        "|Zgrzewy|*.nzg" +
                                        "|Zgrzewy|*.uhn" +
                                        "|Zgrzewy|*.uhx" +
                                        "|Zgrzewy|*.uhnx" +
                                        "|Zgrzewy|*.zee" +
                                        "|Zgrzewy|*.zee4",
            };

            // Configure with a model list sets OpenWelds and CanConnect only for these two models.
            // The builders that call ConfigureAllDevices set them for every model.
            var models = new[] { DeviceModel.ZEEN_2000_TELROREL_Privotec, DeviceModel.ZERN_800_TELROREL };
            devicesAccessManager.Configure(models, config =>
            {
                config.OpenWelds = true;
                config.CanConnect = true;
            });

            // Only the ZEXNv4 device brand is passed, and the brand object is SYREVANBrand, the
            // same type the SYREVAN builder uses.
            var brands = new[] { DeviceBrand.ZEXNv4 };

            var brand = new SYREVANBrand(
                brandCommonInformation,
                brandCommonSettings,
                brands,
                devicesAccessManager);

            return brand;
        }

        /// <summary>
        /// Builds the visibility map handed to BrandCommonSettings by Build. Every element starts
        /// visible and only the listed ones are then overridden. In WPF, Hidden keeps an element's
        /// layout space while Collapsed removes it. The serial number and update check therefore
        /// leave gaps, but the six collapsed language menu entries and the registration entry leave
        /// none.
        /// </summary>
        private IUIAccessManager GetUIAccessManager()
        {
            IUIAccessManager uIAccessManager = new UIAccessManager();

            var uIElementVisiblitySettings = new UIElementVisiblitySettings();
            uIElementVisiblitySettings
                .SetAllVisible()
                .SetOrChangeVisible(UIElementType.ProductSerialNumber, Visibility.Hidden)
                .SetOrChangeVisible(UIElementType.CheckForUpdatesFunctionality, Visibility.Hidden)
                .SetOrChangeVisible(UIElementType.MainContextMenu_UserRegistration, Visibility.Collapsed)
                .SetOrChangeVisible(UIElementType.MainContextMenu_Lang_DEU, Visibility.Collapsed)
                .SetOrChangeVisible(UIElementType.MainContextMenu_Lang_UKR, Visibility.Collapsed)
                .SetOrChangeVisible(UIElementType.MainContextMenu_Lang_POL, Visibility.Collapsed)
                .SetOrChangeVisible(UIElementType.MainContextMenu_Lang_ROU, Visibility.Collapsed)
                .SetOrChangeVisible(UIElementType.MainContextMenu_Lang_RUS, Visibility.Collapsed)
                .SetOrChangeVisible(UIElementType.MainContextMenu_Lang_SLO, Visibility.Collapsed);
            uIAccessManager.SetSettings(uIElementVisiblitySettings);
            return uIAccessManager;
        }

        /// <summary>
        /// Both cultures get the same overrides. Short dates show a two-digit day, two-digit month
        /// and four-digit year separated by dots. Short times use a 24-hour clock with seconds.
        /// </summary>
        private IBrandCultureInfoSettings GetCultureSettings()
        {
            const string dateFormat = "dd.MM.yyyy";
            const string timeFormat = "HH:mm:ss";

            var cultureSettings = new StandardBrandCultureInfoSettings();

            // A CultureInfo made with new is writable, so the pattern assignments below succeed.
            // An instance from CultureInfo.GetCultureInfo is read-only and would throw
            // InvalidOperationException on them.
            var CsCz = new CultureInfo("cs-CZ");
            CsCz.DateTimeFormat.ShortDatePattern = dateFormat;
            CsCz.DateTimeFormat.ShortTimePattern = timeFormat;

            var Eng = new CultureInfo("en");
            Eng.DateTimeFormat.ShortDatePattern = dateFormat;
            Eng.DateTimeFormat.ShortTimePattern = timeFormat;

            cultureSettings.AddCustomCultureInfoForLang("cz-CZ", CsCz);
            cultureSettings.AddCustomCultureInfoForLang("en", Eng);
            // Any language not added above resolves to the same modified Czech instance used for
            // its own key.
            cultureSettings.AddCustomCultureInfoForAllOtherLang(CsCz);

            return cultureSettings;
        }
    }
}
