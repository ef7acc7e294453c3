/*
 * Adds little-endian integer, length-prefixed string and date helpers to Stream for reading and
 * writing a binary format. Multi-byte integers put the low byte first. The date reader and writer
 * share one 8-byte layout.
 */
using System;
using System.IO;
using System.Text;

namespace LanvaVo.Services
{
    public static class StreamExtensions
    {
        public static void Write(this Stream sp, byte[] data)
        {
            sp.Write(data, 0, data.Length);
        }

        public static void WriteByte(this Stream sp, byte data)
        {
            sp.Write(new byte[] { data }, 0, 1);
        }

        public static void WriteUint16(this Stream sp, ushort data)
        {
            // Low byte first: 0x1234 is written as 0x34, 0x12.
            sp.Write(new byte[] { (byte)(data & 0xFF), (byte)(data >> 8) }, 0, 2);
        }

        public static void WriteUint32(this Stream sp, uint value)
        {
            // Writes one byte at a time and shifts right by 8 after each, so the least significant
            // byte goes first.
            sp.Write(((new byte[] { (byte)(value) })), 0, 1); value >>= 8;
            sp.Write(((new byte[] { (byte)(value) })), 0, 1); value >>= 8;
            sp.Write(((new byte[] { (byte)(value) })), 0, 1); value >>= 8;
            sp.Write(((new byte[] { (byte)(value) })), 0, 1);
        }

        public static void WriteInt32(this Stream sp, int value)
        {
            WriteUint32(sp, (uint)value);
        }

        public static int ReadUint16(this Stream sp)
        {
            return (sp.ReadByte() << 0) |
                (sp.ReadByte() << 8);
        }

        public static int ReadUint32(this Stream sp)
        {
            // Two 16-bit halves, low half first, form the 32-bit value in the same byte order that
            // WriteUint32 uses.
            return (sp.ReadUint16() << 0) |
                (sp.ReadUint16() << 16);
        }

        public static bool ReadBool(this Stream sp)
        {
            return sp.ReadByte() != 0;
        }

        public static string ReadStringU16(this Stream sp)
        {
            // A single prefix byte gives the length in bytes, from 0 to 255. Encoding.Unicode then
            // decodes UTF-16 little-endian, so each character usually takes two of those bytes.
            int length = sp.ReadByte();
            byte[] ret = new byte[length];

            sp.ReadBuff(ret, length);

            return Encoding.Unicode.GetString(ret);
        }

        public static string ReadString(this Stream sp)
        {
            int length = sp.ReadByte();
            byte[] ret = new byte[length];

            sp.ReadBuff(ret, length);
            // Same one-byte prefix, decoded as ASCII.
            return Encoding.ASCII.GetString(ret);
        }

        /// <summary>
        /// The caller chooses the prefix width. Its bytes are read as an int in machine byte order,
        /// and any bytes beyond the fourth are ignored. A 2-byte prefix 0x05 0x00 gives length 5 on
        /// a little-endian machine.
        /// </summary>
        public static unsafe string ReadString(this Stream sp, int lengthBytesCount)
        {
            int length = 0;

            byte[] lengthBuffer = new byte[lengthBytesCount];

            sp.ReadBuff(lengthBuffer, lengthBytesCount);

            byte[] lengthValue = new byte[sizeof(int)];
            Array.Copy(lengthBuffer, lengthValue, Math.Min(lengthBytesCount, sizeof(int)));

            fixed (byte* pData = lengthValue)
            {
                int* pStrLen = (int*)pData;
                length = *pStrLen;
            }

            if (length < 0)
            {
                throw new InvalidDataException("Invalid string length: " + length);
            }

            using (MemoryStream ret = new MemoryStream())
            {
                byte[] chunk = new byte[4096];
                int remaining = length;

                while (remaining > 0)
                {
                    // Read may return fewer bytes than asked, so the loop continues until the
                    // whole length is in; a return of 0 means the stream ended early.
                    int read = sp.Read(chunk, 0, Math.Min(chunk.Length, remaining));

                    if (read <= 0)
                    {
                        throw new EndOfStreamException();
                    }

                    ret.Write(chunk, 0, read);
                    remaining -= read;
                }

                return Encoding.UTF8.GetString(ret.ToArray());
            }
        }

        public static void ReadBuff(this Stream sp, byte[] buff, int length)
        {
            for (int i = 0; i < length; i++)
            {
                buff[i] = (byte)(sp.ReadByte());
            }
        }

        public static byte[] ReadBuff(this Stream sp, int length)
        {
            byte[] buff = new byte[length];
            sp.ReadBuff(buff, length);

            return buff;
        }

        /// <summary>
        /// Eight bytes: hour, minute, second, millisecond, month and day, then a little-endian
        /// 16-bit year, in the same order WriteDateTime uses.
        /// </summary>
        public static DateTime ReadDateTime(this Stream sp)
        {
            int hour = sp.ReadByte();   // 0 - 23
            int minute = sp.ReadByte(); // 0 - 59
            int second = sp.ReadByte(); // 0 - 59
            int millisecond = sp.ReadByte();

            int month = sp.ReadByte();
            int day = sp.ReadByte(); // 1 - 31
            int year = sp.ReadUint16();

            // Values outside the DateTime ranges make this constructor throw
            // ArgumentOutOfRangeException.
            return new DateTime(year, month, day, hour, minute, second, millisecond);
        }

        public static void WriteDateTime(this Stream sp, DateTime date)
        {
            sp.WriteByte((byte)(date.Hour));

            sp.WriteByte((byte)(date.Minute));
            sp.WriteByte((byte)(date.Second));
            sp.WriteByte((byte)(date.Millisecond));

            sp.WriteByte((byte)(date.Month));
            sp.WriteByte((byte)(date.Day));

            sp.WriteUint16((ushort)date.Year);
        }

        /// <summary>
        /// Same byte layout as WriteUint16, but for a signed value: -2 is written as 0xFE, 0xFF.
        /// </summary>
        public static void WriteShort(this Stream stream, short value)
        {
            stream.WriteByte((byte)value);
            stream.WriteByte((byte)(value >> 8));
        }
    }
}
