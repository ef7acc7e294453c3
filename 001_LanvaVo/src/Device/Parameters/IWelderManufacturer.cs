/*
 * Manufacturer text lines and a logo number; LogoId is nullable, so no logo can be told apart from
 * zero.
 */
namespace LanvaVo.Device.Parameters
{
    public interface IWelderManufacturer
    {
        string Name1 { get; set; }
        string Name2 { get; set; }
        string Address1 { get; set; }
        string Address2 { get; set; }
        int? LogoId { get; set; }
    }
}
