using System.Runtime.InteropServices;

namespace LanvaVo.Services
{
    /// <summary>
    /// Kind of data a partition of a firmware update file holds.
    /// </summary>
    internal enum DfuDataType : uint
    {
        Firmware = 1,
        Translations = 2
    }

    /// <summary>
    /// Opens the partition table: how many items are used and the table format version.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DfuPartitionTableHeader
    {
        public byte Count;
        public byte Version;
    }

    /// <summary>
    /// One partition: its kind, its size in bytes and the CRC32 of its plain data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DfuPartitionTableItem
    {
        public DfuDataType DataType;
        public int DataSize;
        public uint DataCrc;
    }

    /// <summary>
    /// A partition's table item with the data it describes.
    /// </summary>
    internal struct DfuPacket
    {
        public DfuPartitionTableItem Item;
        public byte[] Data;
    }

    internal struct DfuTranslationItem
    {
        public int Length;
    }
}
