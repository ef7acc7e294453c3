/*
 * Maps option code 0 to the localized Fast text and 1 to SlowerOnGenerator, in one shared,
 * replaceable dictionary.
 */
using System.Collections.Generic;
using LanvaVo.Resources;

namespace LanvaVo.Device
{
    public static class VoltageChangeSpeed
    {
        public static IDictionary<int, string> SpeedList { get; set; } = new Dictionary<int, string>
        {
            { 0, Lang.Fast },
            {1, Lang.SlowerOnGenerator}
        };
    }
}
