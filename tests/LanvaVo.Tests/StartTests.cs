/*
 * Checks start-up pieces that need no device: every designer string resolves to text, and the
 * running brand's identity, known device brands, per-model access, menu visibility and culture
 * lookup are as expected. It also checks that the UI settings store keeps the first instance of a
 * type, and how long the busy indicator's minimum time holds. The brand tests all read the static
 * Branding.Current, so their expected values hold only for the brand this test build runs as.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using LanvaVo.Device.Parameters;
using LanvaVo.MVVM;
using LanvaVo.Properties;
using LanvaVo.Resources;
using LanvaVo.Services.Brandings;
using LanvaVo.Services.UIAccess;
using LanvaVo.Services.UIAccess.SettingsTypes;

using Xunit;

namespace LanvaVo.Tests
{
    /// <summary>
    /// What of the program's start Mono can load: the UI strings, the brand the program runs as
    /// (known device brands, device access, menu items, culture per language), the UI settings
    /// store and the busy indicator's minimum time.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void EveryUiStringOfTheDesignerIsInTheEmbeddedResource()
        {
            // Reflects over every public static string property of Lang; a getter that yields null
            // or empty marks a key the embedded resource lacks, and the names are gathered so one
            // failure lists them all.
            var missing = typeof(Lang).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string))
                .Where(p => string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name)
                .ToList();

            Assert.Empty(missing);
            Assert.Equal("Connect", Lang.Connect);
            // The format string must keep its two placeholders in this order: formatting with
            // "1.0" and "1.1" has to give exactly the sentence asserted.
            Assert.Equal("Current version: 1.0, new version: 1.1", string.Format(Lang.CurrentNewFirmwareVersions, "1.0", "1.1"));
        }

        [Fact]
        public void TheProgramRunsAsThePrivotecBrand()
        {
            Assert.Equal("Privotec", Branding.Current.BrandInfo.Name);
            Assert.Equal("RalroLin", Branding.Current.BrandInfo.MainWindowTitle);
            // The default language (pl-PL) has no culture of its own: the Czech one stands for it.
            Assert.Equal("cs-CZ", Branding.Current.BrandSettings.Lang);
        }

        [Theory]
        [InlineData(DeviceBrand.ZEXNv4, true)]
        [InlineData(DeviceBrand.ZEXN800, false)]
        public void TheBrandKnowsOnlyItsDeviceBrands(DeviceBrand deviceBrand, bool known)
        {
            // IsKnownDevice is true only for device brands the current brand lists; here ZEXNv4 is
            // listed and ZEXN800 is not.
            Assert.Equal(known, Branding.Current.IsKnownDevice(deviceBrand));
        }

        [Theory]
        [InlineData(DeviceModel.ZERN_800_TELROREL, true)]
        [InlineData(DeviceModel.ZERN_800, false)]
        public void TheBrandLetsConnectAndOpenWeldsOnlyOfItsModels(DeviceModel model, bool granted)
        {
            // Access settings are looked up per model, and CanConnect and OpenWelds follow the
            // same grant here, so each model gets both or neither.
            var access = Branding.Current.DeviceAcces().GetSettings(model);

            Assert.Equal(granted, access.CanConnect);
            Assert.Equal(granted, access.OpenWelds);
        }

        [Theory]
        [InlineData(UIElementType.MainContextMenu_Lang_ENG, "Visible")]
        [InlineData(UIElementType.MainContextMenu_Lang_POL, "Collapsed")]
        [InlineData(UIElementType.ProductSerialNumber, "Hidden")]
        public void TheBrandShowsOnlyItsMenuItems(UIElementType element, string expected)
        {
            var settings = Branding.Current.BrandSettings.UIAccessManager.GetSettings<UIElementVisiblitySettings>();
            // Called by reflection: the tests are not compiled against WPF's Visibility.
            var visibility = typeof(UIElementVisiblitySettings).GetMethod("IsElementVisible").Invoke(settings, new object[] { element });

            // ToString of the returned enum value gives its member name, so the three cases cover
            // Visible, Collapsed and Hidden.
            Assert.Equal(expected, visibility.ToString());
        }

        [Theory]
        [InlineData("en", "en")]          // exact key
        [InlineData("en-GB", "en")]       // key contained in the language (no match: see the brand's Lang)
        public void CultureIsLookedUpByLanguageWithFallback(string uiLang, string expected)
        {
            // The Name of the returned culture is compared, so a fallback match must return the
            // culture stored under the matched key, not one built from the requested language.
            Assert.Equal(expected, Branding.Current.BrandSettings.CustomCultureInfo.GetCustomCultureInfoForUILang(uiLang).Name);
        }

        [Fact]
        public void CultureLookupWithoutFallbackFailsForAnUnknownLanguage()
        {
            // A fresh settings object with only "en" registered, so "de-DE" matches no key exactly
            // or by containment.
            var cultures = new StandardBrandCultureInfoSettings();
            cultures.AddCustomCultureInfoForLang("en", new CultureInfo("en"));

            Assert.Throws<NotImplementedException>(() => cultures.GetCustomCultureInfoForUILang("de-DE"));
        }

        /// <summary>
        /// A settings type no brand registers, so the store starts without it; Value tells stored
        /// instances apart.
        /// </summary>
        private class TestUISettings : UISettings
        {
            public string Value { get; set; }
        }

        [Fact]
        public void UISettingsFirstOfATypeWinsAndDefaultsAreNotStored()
        {
            IUIAccessManager manager = new UIAccessManager();

            // With no argument GetSettings hands back a new default instance when nothing is
            // stored, but does not keep it: asking again with false gives null.
            var defaults = manager.GetSettings<TestUISettings>();
            Assert.Null(defaults.Value);
            Assert.Null(manager.GetSettings<TestUISettings>(false));

            manager.SetSettings(new TestUISettings { Value = "first" });
            // A second instance of an already stored type is ignored, so the first one keeps being
            // returned.
            manager.SetSettings(new TestUISettings { Value = "second" });

            Assert.Equal("first", manager.GetSettings<TestUISettings>().Value);
        }

        [Fact]
        public async Task FinishTaskWaitsForTheRestOfTheMinimumTime()
        {
            var delay = new MinTaskDelay();
            var watch = Stopwatch.StartNew();

            // StartTask(300) sets a 300 ms minimum; after 100 ms of work FinishTask waits the
            // remaining 200 ms or so, so the whole span is near 300 ms (280 allows timer slack,
            // 2000 allows slow machines).
            delay.StartTask(300);
            await Task.Delay(100);
            await delay.FinishTask();
            Assert.InRange(watch.ElapsedMilliseconds, 280, 2000);

            // Work longer than the minimum finishes at once.
            delay.StartTask(50);
            await Task.Delay(100);
            watch.Restart();
            await delay.FinishTask();
            // The 100 ms of work exceeds the 50 ms minimum, so FinishTask adds no wait; the watch,
            // restarted just before, measures only that call.
            Assert.InRange(watch.ElapsedMilliseconds, 0, 50);
        }
    }
}
