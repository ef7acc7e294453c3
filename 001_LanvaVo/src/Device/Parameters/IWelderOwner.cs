/*
 * Owner name and address lines with a WPF bitmap logo, unlike the manufacturer's numeric logo id.
 */
using System.Windows.Media.Imaging;

namespace LanvaVo.Device.Parameters
{
    public interface IWelderOwner
    {
        string Name1 { get; set; }
        string Name2 { get; set; }
        string Address1 { get; set; }
        BitmapSource Logo { get; set; }
    }
}
