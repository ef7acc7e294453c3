/*
 * Four independent boolean mode flags; nothing here makes them mutually exclusive.
 */
namespace LanvaVo.Device
{
    public interface IWeldingModes
    {
        bool Manually { get; set; }
        bool Scanner { get; set; }
        bool Barcode { get; set; }
        bool AsPrevious { get; set; }
    }
}
