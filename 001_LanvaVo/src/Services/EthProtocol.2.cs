namespace LanvaVo.Services
{
    using System;
    using System.Runtime.InteropServices;

    public partial class EthProtocol
    {
        /// <summary>
        /// Copies a struct's bytes in its marshalled layout, the inverse of DeserializeValueType.
        /// </summary>
        private static unsafe byte[] SerializeValueType<T>(T data) where T : struct
        {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(T))];
            fixed (byte* pins = bytes)
                Marshal.StructureToPtr(data, (IntPtr)pins, false);
            return bytes;
        }
    }
}
