/*
 * Memory figures; each is nullable, so a missing value can be told apart from zero.
 */
namespace LanvaVo.Device
{
    public interface IWelderMemory
    {
        int? Total { get; set; }
        int? Used { get; set; }
        int? Free { get; set; }
    }
}
