/*
 * Plain holder for a version number with major, minor and build parts.
 */
namespace LanvaVo.Services
{
    public class FirmwareVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
    }
}
