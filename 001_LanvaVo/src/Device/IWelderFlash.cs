/*
 * Paired flag and file name for downloading and uploading the device flash contents.
 */
namespace LanvaVo.Device
{
    public interface IWelderFlash
    {
        bool? DownloadFlash { get; set; }
        string DownloadFileName { get; set; }
        bool? UploadFlash { get; set; }
        string UploadFileName { get; set; }
    }
}
