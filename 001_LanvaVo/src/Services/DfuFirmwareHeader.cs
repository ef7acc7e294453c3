/*
 * Serializes a firmware header as four version bytes (major, minor, patch, build) and then the
 * device brand as a 32-bit value. Each part keeps only its low 8 bits after the byte cast, so a
 * part of 256 is written as 0.
 */
using System.IO;
using LanvaVo.Device.Parameters;
using LanvaVo.Device.ZEXNv4;

namespace LanvaVo.Services
{
    internal struct DfuFirmwareHeader
    {
        public EmbeddedVersion Version;
        public DeviceBrand DeviceBrand;

        public byte[] Serialize()
        {
            var stream = new MemoryStream();
            stream.WriteByte((byte)Version.Major);
            stream.WriteByte((byte)Version.Minor);
            stream.WriteByte((byte)Version.Patch);
            stream.WriteByte((byte)Version.Build);
            stream.WriteUint32((uint)DeviceBrand);
            return stream.ToArray();
        }
    }
}
