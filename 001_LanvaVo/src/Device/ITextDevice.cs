/*
 * Device with a settable text resource and an error message string for it.
 */
using LanvaVo.View;

namespace LanvaVo.Device
{
    public interface ITextDevice
    {
        TextsResource TextsResource { get; set; }

        string TextsErrorMessage { get; set; }
    }
}
