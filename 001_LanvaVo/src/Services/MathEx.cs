/*
 * Reinterprets the 32 bits of a float as an unsigned integer and back, without any numeric
 * conversion.
 */
namespace LanvaVo.Services
{
    using System;
    using System.Runtime.InteropServices;

    public static class MathEx
    {
        /// <summary>
        /// Both fields sit at offset 0, so writing one and reading the other exposes the same bits;
        /// 0x3F800000 reads as 1.0f.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct UInt32ToFloat
        {
            [FieldOffset(0)]
            public UInt32 UInt32;

            [FieldOffset(0)]
            public float Single;
        }

        public static float IEEE_754_to_float(byte[] raw)
        {
            UInt32ToFloat conv = new UInt32ToFloat();

            // Assembles the first four bytes little-endian, with raw[0] lowest; the array needs at
            // least four bytes.
            conv.UInt32 = (uint)(raw[0] | (raw[1] << 8) | (raw[2] << 16) | (raw[3] << 24));

            return conv.Single;
        }

        public static float IEEE_754_to_float(uint raw)
        {
            UInt32ToFloat conv = new UInt32ToFloat();
            conv.UInt32 = raw;

            return conv.Single;
        }

        public static uint Float_To_IEEE_754(float raw)
        {
            UInt32ToFloat conv = new UInt32ToFloat();
            conv.Single = raw;

            return conv.UInt32;
        }
    }
}
