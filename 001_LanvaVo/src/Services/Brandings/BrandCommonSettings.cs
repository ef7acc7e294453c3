/*
 * Bundles a brand's UI access manager, culture lookup and accepted weld file filter, and derives
 * the language from the culture lookup instead of storing it.
 */
using LanvaVo.Device.Parameters;
using LanvaVo.Services.UIAccess;

namespace LanvaVo.Services.Brandings
{
    public class BrandCommonSettings
    {
        /// <summary>
        /// This is recomputed on every read, so a change to the saved language setting shows up
        /// without rebuilding the brand.
        /// </summary>
        public string Lang => CustomCultureInfo.GetCurrentOrDefaultLang();
        public string AccesibleWeldFileExtensions { get; set; }
        public IUIAccessManager UIAccessManager { get; private set; }
        public IBrandCultureInfoSettings CustomCultureInfo { get; set; }

        public BrandCommonSettings(IUIAccessManager uIAccessManager, IBrandCultureInfoSettings customCultureInfo)
        {
            UIAccessManager = uIAccessManager;
            CustomCultureInfo = customCultureInfo;
        }
    }
}
