/*
 * Welding kit list with a selected index; CurrentWeldingKit has no setter, and AddAll is a
 * settable callback.
 */
using LanvaVo.Device.Parameters;
using System;
using System.Collections.Generic;

namespace LanvaVo.Device
{
    public interface IWeldingKits
    {
        IWeldingKit CurrentWeldingKit { get; }
        int WeldingKitIndex { get; set; }
        IList<IWeldingKit> WeldingKitList { get; set; }
        Action AddAll { get; set; }
    }
}
