/*
 * Builds the Torlenia brand on each call from new objects. All UI elements stay visible and every
 * device model may open welds and connect. Every value of DeviceBrand is passed to TorleniaBrand.
 * Seven neutral cultures are registered by two-letter key, and Polish is the fallback for any
 * other language.
 */
namespace LanvaVo.Services.Brandings.BrandBuilders
{
    using System;
    using System.Globalization;
    using System.Linq;
    using LanvaVo.Device.Parameters;
    using LanvaVo.Services.Brandings.Brands;
    using LanvaVo.Services.Brandings.DevicesAccess;
    using LanvaVo.Services.UIAccess;
    using LanvaVo.Services.UIAccess.SettingsTypes;

    /// <summary>
    /// Builds the Torlenia brand, the only one here that shows every UI element and accepts all
    /// device brands.
    /// </summary>
    public class TorleniaBrandBuilder
    {
        public IBrandType Build()
        {
            IUIAccessManager uIAccessManager = new UIAccessManager();
            IDeviceAccessManager devicesAccessManager = new StandardDeviceAccessManager();

            // RevisionHistory is set only in this builder among those shown. The other builders
            // leave it unassigned in their initializers.
            BrandCommonInformation brandCommonInformation = new BrandCommonInformation
            {
                Name = "Torlenia",
                CompanyName = "Torlenia Sp. z o.o.",
                ShortCompanyName = "Torlenia",
                ProductName = "LanvaVo®",
                Adress1 = "ul. Przykładowa 1",
                Adress2 = "00-000 Exampletown",
                Telefon = "+48 00 000 00 00",
                WWW = "https://www.weldmaker.example/",
                Email = "info@weldmaker.example",
                RevisionHistory = "https://nc.weldmaker.example/ReleaseNotes/LanvaVo.txt",
                MainWindowTitle = "Torlenia",
            };

            // SetAllVisible is the only call, so no element is hidden or collapsed.
            UIElementVisiblitySettings uIElementVisiblitySettings = new UIElementVisiblitySettings();
            uIElementVisiblitySettings
                .SetAllVisible();

            uIAccessManager.SetSettings(uIElementVisiblitySettings);

            // *.bin is added only to the combined first entry. There is no separate Zgrzewy|*.bin
            // pair, so the filter still has 7 entries, but the first matches seven patterns.
            var brandCommonSettings = new BrandCommonSettings(uIAccessManager, this.GetCultureSettings())
            {
                AccesibleWeldFileExtensions = "Zgrzewy|*.nzg;*.uhn;*.uhx;*.uhnx;*.zee;*.zee4;*.bin" +
                                        "|Zgrzewy|*.nzg" +
                                        "|Zgrzewy|*.uhn" +
                                        "|Zgrzewy|*.uhx" +
                                        "|Zgrzewy|*.uhnx" +
                                        "|Zgrzewy|*.zee" +
                                        "|Zgrzewy|*.zee4",
            };

            devicesAccessManager.ConfigureAllDevices(config =>
            {
                config.OpenWelds = true;
                config.CanConnect = true;
            });

            // Enum.GetValues returns an untyped Array. OfType<DeviceBrand> turns it into a typed
            // sequence of every declared DeviceBrand value, evaluated lazily when enumerated.
            var brands = Enum.GetValues(typeof(DeviceBrand)).OfType<DeviceBrand>();

            var brand = new TorleniaBrand(
                brandCommonInformation,
                brandCommonSettings,
                brands,
                devicesAccessManager);

            return brand;
        }

        /// <summary>
        /// Each culture is keyed by its own two-letter code and keeps framework default patterns.
        /// Polish is not given a key of its own. It is reached through the fallback as the specific
        /// culture pl-PL, while the others are neutral cultures.
        /// </summary>
        private IBrandCultureInfoSettings GetCultureSettings()
        {
            var cultureSettings = new StandardBrandCultureInfoSettings();

            var cs = new CultureInfo("cs");

            var eng = new CultureInfo("en");
            var deu = new CultureInfo("de");

            var sk = new CultureInfo("sk");
            var rus = new CultureInfo("ru");
            var ukr = new CultureInfo("uk");
            var rum = new CultureInfo("ro");
            var pol = new CultureInfo("pl-PL");

            cultureSettings.AddCustomCultureInfoForLang("cs", cs);
            cultureSettings.AddCustomCultureInfoForLang("en", eng);
            cultureSettings.AddCustomCultureInfoForLang("de", deu);
            cultureSettings.AddCustomCultureInfoForLang("sk", sk);
            cultureSettings.AddCustomCultureInfoForLang("ru", rus);
            cultureSettings.AddCustomCultureInfoForLang("uk", ukr);
            cultureSettings.AddCustomCultureInfoForLang("ro", rum);
            cultureSettings.AddCustomCultureInfoForAllOtherLang(pol);

            return cultureSettings;
        }
    }
}
