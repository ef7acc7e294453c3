/*
 * Looks up a culture's label in the Lang resources under "Lang_" plus its name, such as
 * "Lang_en-US", and otherwise uses its DisplayName.
 */
namespace LanvaVo.Utilities
{
    using LanvaVo.Resources;
    using System.Globalization;
    using Syncfusion.Windows.Shared;

    public static class CultureInfoExt
    {
        public static string GetLanguageString(this CultureInfo value)
        {
            string ret = Lang.ResourceManager.GetString("Lang_" + value.Name);

            if (ret.IsNullOrWhiteSpace())
            {
                ret = value.DisplayName;
            }

            return ret;
        }
    }
}
