using System;

namespace LanvaVo.MVVM
{
    /// <summary>
    /// Buttons of a child window; a click reports the flag of its button. SendDisabled shows the
    /// Send button greyed out.
    /// </summary>
    [Flags]
    public enum VisibleButtonsFlag
    {
        OkVisible = 1,
        CancelVisible = 2,
        CloseVisible = 4,
        SaveVisible = 8,
        SendVisible = 16,
        SendDisabled = 32
    }
}
