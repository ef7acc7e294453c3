/*
 * An operator entry identified by a code with a display name.
 */
namespace LanvaVo.Device.Parameters
{
    public interface IWelderOperator
    {
        string Code { get; set; }
        string Name { get; set; }
    }
}
