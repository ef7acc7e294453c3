/*
 * Builds the firmware payload of a DFU package: the version and brand header, then the flash image
 * without its bootloader region.
 */
using System.Linq;

namespace LanvaVo.Services
{
    internal struct DfuFirmware
    {
        public const int BootloaderSize = 0x4000;

        public DfuFirmwareHeader Header;
        public FlashFile Flash;

        public byte[] Serialize()
        {
            var stream = new System.IO.MemoryStream();
            stream.Write(Header.Serialize());
            // Drops the first 0x4000 (16384) bytes, so an image no larger than that adds no data.
            stream.Write(Flash.Data.Skip(BootloaderSize).ToArray());
            return stream.ToArray();
        }
    }
}
