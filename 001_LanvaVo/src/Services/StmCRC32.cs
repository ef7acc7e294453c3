/*
 * Computes a CRC-32 over 32-bit words, MSB-first, with no bit reflection and no final XOR. The
 * byte overload packs bytes into words first.
 */
using System;
using System.Linq;

namespace LanvaVo.Services
{
    static class StmCRC32
    {
        static uint calculateWord(uint crc, uint data)
        {
            crc ^= data;
            for (int i = 0; i < 32; i++)
            {
                if ((crc & 0x80000000) != 0)
                {
                    crc = (crc << 1) ^ 0x04C11DB7; // Polynomial used in STM32
                }
                else
                {
                    crc = (crc << 1);
                }
            }

            return crc;
        }

        /// <summary>
        /// initialValue is the starting register, so passing an earlier result continues a CRC
        /// across buffers. An empty buffer returns it unchanged.
        /// </summary>
        public static uint Calculate (uint[] buffer, uint initialValue = 0xFFFFFFFF)
        {
            foreach (uint data in buffer)
            {
                initialValue = calculateWord(initialValue, data);
            }
            
            return initialValue;
        }

        public static uint Calculate(byte[] buffer, uint initialValue = 0xFFFFFFFF)
        {
            for (int i = 0; i < (buffer.Length / 4) * 4; i += 4)
            {
                // Words are read in the platform's byte order, so bytes 01 02 03 04 become
                // 0x04030201 on little-endian machines.
                uint data = BitConverter.ToUInt32(buffer, i);
                initialValue = calculateWord(initialValue, data);
            }

            var remain = buffer.Length % 4;

            if (remain != 0)
            {
                var lastElements = buffer
                    .Skip(buffer.Length / 4 * 4)
                    .Take(remain);

                // A short tail is zero-padded to a full word. A 6-byte buffer gives one word from
                // bytes 0-3, then a second word from bytes 4 and 5 plus two zero bytes.
                var alignBytes = new byte[4 - remain];

                var allBytes = lastElements.Concat(alignBytes);

                var c = allBytes.ToArray();

                initialValue = calculateWord(initialValue, BitConverter.ToUInt32(c, 0));
            }

            return initialValue;
        }
    }
}
