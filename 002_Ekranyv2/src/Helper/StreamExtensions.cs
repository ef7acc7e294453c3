/*
 * Writes a ushort to a stream as two bytes, low byte first: 0x1234 gives 0x34, then 0x12.
 */
using System.IO;

namespace Ekranyv2.Helper
{
    public static class StreamExtensions
    {
        public static void WriteUint16(this Stream stream, ushort value)
        {
            stream.WriteByte((byte)(value & 0xFF));
            stream.WriteByte((byte)(value >> 8));
        }
    }
}
