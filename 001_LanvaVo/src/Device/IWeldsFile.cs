/*
 * File name, extension and untyped contents for a welds file; FileData is object, so callers must
 * cast it.
 */
namespace LanvaVo.Device
{
    public interface IWeldsFile
    {
        string FileName { get; set; }
        string FileExt { get; set; }
        object FileData { get; set; }
    }
}
