/*
 * Holds a callback that implementations call with an integer progress value.
 */
using System;

namespace LanvaVo.Device
{
    public interface IProgressAction
    {
        Action<int> ProgressAction { get; set; }
    }
}
