using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using LanvaVo.Device.Parameters;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services.Brandings;
using LanvaVo.Services.Brandings.DevicesAccess;
using LanvaVo.Services.UIAccess;

using Xunit;

namespace LanvaVo.Tests
{
    /// <summary>
    /// What of the program's start Mono can load: the UI strings, the brand rules (device access,
    /// culture per language, UI settings store) and the busy indicator's minimum time. The brand
    /// builders themselves set WPF Visibility values, which Mono cannot load.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void EveryUiStringOfTheDesignerIsInTheEmbeddedResource()
        {
            var missing = typeof(Lang).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string))
                .Where(p => string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name)
                .ToList();

            Assert.Empty(missing);
            Assert.Equal("Connect", Lang.Connect);
            Assert.Equal("Current version: 1.0, new version: 1.1", string.Format(Lang.CurrentNewFirmwareVersions, "1.0", "1.1"));
        }

        [Fact]
        public void DeviceAccessIsGrantedOnlyToConfiguredModels()
        {
            IDeviceAccessManager access = new StandardDeviceAccessManager();
            access.Configure(new[] { DeviceModel.ZEEN_2000_TELROREL_Privotec, DeviceModel.ZERN_800_TELROREL }, config =>
            {
                config.OpenWelds = true;
                config.CanConnect = true;
            });

            Assert.True(access.GetSettings(DeviceModel.ZERN_800_TELROREL).CanConnect);
            Assert.True(access.GetSettings(DeviceModel.ZEEN_2000_TELROREL_Privotec).OpenWelds);

            var other = access.GetSettings(DeviceModel.ZERN_800);
            Assert.False(other.CanConnect);
            Assert.False(other.OpenWelds);
            Assert.Equal(DeviceModel.NONE, other.Device);
        }

        [Fact]
        public void ABrandKnowsOnlyItsDeviceBrands()
        {
            var settings = new BrandCommonSettings(new UIAccessManager(), new StandardBrandCultureInfoSettings());
            IBrandType brand = new Services.Brandings.Brands.SYREVANBrand(new BrandCommonInformation { Name = "Privotec" }, settings,
                new[] { DeviceBrand.ZEXNv4 }, new StandardDeviceAccessManager());

            Assert.True(brand.IsKnownDevice(DeviceBrand.ZEXNv4));
            Assert.False(brand.IsKnownDevice(DeviceBrand.ZEXN800));
            Assert.False(brand.IsKnownDevice(DeviceBrand.UNKNOWN));
        }

        [Theory]
        [InlineData("en", "en")]          // exact key
        [InlineData("en-GB", "en")]       // key contained in the language
        [InlineData("cs-CZ", "cs-CZ")]    // no match: the culture for all other languages
        [InlineData("pl-PL", "cs-CZ")]
        public void CultureIsLookedUpByLanguageWithFallback(string uiLang, string expected)
        {
            var cultures = new StandardBrandCultureInfoSettings();
            cultures.AddCustomCultureInfoForLang("cz-CZ", new CultureInfo("cs-CZ"));
            cultures.AddCustomCultureInfoForLang("en", new CultureInfo("en"));
            cultures.AddCustomCultureInfoForAllOtherLang(new CultureInfo("cs-CZ"));

            Assert.Equal(expected, cultures.GetCustomCultureInfoForUILang(uiLang).Name);
        }

        [Fact]
        public void CultureLookupWithoutFallbackFailsForAnUnknownLanguage()
        {
            var cultures = new StandardBrandCultureInfoSettings();
            cultures.AddCustomCultureInfoForLang("en", new CultureInfo("en"));

            Assert.Throws<NotImplementedException>(() => cultures.GetCustomCultureInfoForUILang("de-DE"));
        }

        private class TestUISettings : UISettings
        {
            public string Value { get; set; }
        }

        [Fact]
        public void UISettingsFirstOfATypeWinsAndDefaultsAreNotStored()
        {
            IUIAccessManager manager = new UIAccessManager();

            var defaults = manager.GetSettings<TestUISettings>();
            Assert.Null(defaults.Value);
            Assert.Null(manager.GetSettings<TestUISettings>(false));

            manager.SetSettings(new TestUISettings { Value = "first" });
            manager.SetSettings(new TestUISettings { Value = "second" });

            Assert.Equal("first", manager.GetSettings<TestUISettings>().Value);
        }

        [Fact]
        public async Task FinishTaskWaitsForTheRestOfTheMinimumTime()
        {
            var delay = new MinTaskDelay();
            var watch = Stopwatch.StartNew();

            delay.StartTask(300);
            await Task.Delay(100);
            await delay.FinishTask();
            Assert.InRange(watch.ElapsedMilliseconds, 280, 2000);

            // Work longer than the minimum finishes at once.
            delay.StartTask(50);
            await Task.Delay(100);
            watch.Restart();
            await delay.FinishTask();
            Assert.InRange(watch.ElapsedMilliseconds, 0, 50);
        }
    }
}
