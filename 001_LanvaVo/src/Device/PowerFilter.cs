/*
 * Maps option code 0 to the localized Filtered text and 1 to Unfiltered, in one shared,
 * replaceable dictionary.
 */
using System.Collections.Generic;
using LanvaVo.Resources;

namespace LanvaVo.Device
{
    public static class PowerFilter
    {
        public static IDictionary<int, string> FilterList { get; set; } = new Dictionary<int, string>
        {
            { 0, Lang.Filtered },
            {1, Lang.Unfiltered }
        };
    };
}
