/*
 * Assembles one fully configured brand: fixed company details, a UI access manager that shows
 * every element except three, common settings carrying a weld file filter and an English culture
 * lookup, and a device access manager that lets every device model open welds and connect. Each
 * part is built first, and then all of them go to the brand constructor together with the three
 * device brands it recognises.
 */
using System;
using System.Windows;

using LanvaVo.Device.Parameters;
using LanvaVo.Services.Brandings.Brands;
using LanvaVo.Services.Brandings.DevicesAccess;
using LanvaVo.Services.UIAccess;
using LanvaVo.Services.UIAccess.SettingsTypes;

namespace LanvaVo.Services.Brandings.BrandBuilders
{
    public class IxnoroBrandBuilder
    {
        /// <summary>
        /// Builds the Ixnoro brand: company details, visible UI, file filters, device access and
        /// language.
        /// </summary>
        public IBrandType Build()
        {
            IUIAccessManager uiAccessManager = new UIAccessManager();
            IDeviceAccessManager deviceAccessManager = new StandardDeviceAccessManager();

            #region brand common info
            BrandCommonInformation commonInformation = new BrandCommonInformation()
            {
                Name = "Ixnoro",
                CompanyName = "Ixnoro Company sa",
                ShortCompanyName = "Ixnoro",
                ProductName = "Ixnoro Studio",
                Adress1 = "Sample Street 1",
                Adress2 = "00000 Sampletown",
                Telefon = "+00 000000000",
                WWW = "https://www.ixnoro.example/",
                Email = "hello@ixnoro.example",
                MainWindowTitle = "Ixnoro"
            };
            #endregion

            #region brand ui settings
            UIElementVisiblitySettings elementVisiblitySettings = new UIElementVisiblitySettings();
            // Starting from all-visible means any UIElementType not named here stays visible, and
            // only these three end up Hidden.
            elementVisiblitySettings.SetAllVisible()
                .SetOrChangeVisible(UIElementType.MainContextMenu, Visibility.Hidden)
                .SetOrChangeVisible(UIElementType.ProductSerialNumber, Visibility.Hidden)
                .SetOrChangeVisible(UIElementType.CheckForUpdatesFunctionality, Visibility.Hidden);


            // SetSettings ignores a second settings object of the same type, so this is the only
            // visibility table this manager will keep.
            uiAccessManager.SetSettings(elementVisiblitySettings);

            // The extension string uses the description|pattern pairs of a file dialog filter:
            // three entries, the first matching both extensions.
            BrandCommonSettings commonSettings = new BrandCommonSettings(uiAccessManager, GetCultureSettings())
            {
                AccesibleWeldFileExtensions = "Welds|*.nzg;*.zee4|Welds|*.nzg|Welds|*.zee4"
            };
            #endregion
            #region device brand settings
            // The action runs once for each DeviceModel value, on an entry created on first use,
            // so every model ends up able to open welds and connect.
            deviceAccessManager.ConfigureAllDevices((config) =>
            {
                config.OpenWelds = true;
                config.CanConnect = true;
            });
            #endregion
            #region known device model
            Array deviceModels = Enum.GetValues(typeof(DeviceModel));
            #endregion

            return new IxnoroBrand(commonInformation, commonSettings, new DeviceBrand[] { DeviceBrand.ZEXN800, DeviceBrand.ZEXNv4, DeviceBrand.ZEXN4000 }, deviceAccessManager);
        }

        private IBrandCultureInfoSettings GetCultureSettings()
        {
            StandardBrandCultureInfoSettings cultureInfoSettings = new StandardBrandCultureInfoSettings();
            // One English culture is both the explicit en entry and the fallback, so every
            // non-null UI language resolves to it.
            var c = new System.Globalization.CultureInfo("en");
            cultureInfoSettings.AddCustomCultureInfoForLang("en", c);
            cultureInfoSettings.AddCustomCultureInfoForAllOtherLang(c);

            return cultureInfoSettings;
        }
    }
}
