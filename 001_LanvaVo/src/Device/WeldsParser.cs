/*
 * Holds one settable static factory that picks a two-argument converter from a Type, device brand,
 * model, version and date-time parser.
 */
using System;
using LanvaVo.Device.Parameters;

namespace LanvaVo.Device
{
    public class WeldsParser
    {
        public static Func<Type /*параметр*/,
                            DeviceBrand,
                            DeviceModel,
                            Version,
                            Tools.Parsers.IDateTimeParser,
                            Func<object, object, object>> SelectParser { get; set; }

    }
}
