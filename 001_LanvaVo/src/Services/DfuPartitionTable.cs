/*
 * Partition table of a DFU package: a header and a fixed array of 10 item slots, serialized back
 * to back and then followed by a CRC over them.
 */
using System.IO;
using LanvaVo.Converters;

namespace LanvaVo.Services
{
    internal struct DfuPartitionTable
    {
        public DfuPartitionTableHeader Header;
        public DfuPartitionTableItem[] Items;

        /// <summary>
        /// Returns a copy because this is a value type, so callers must keep the returned value.
        /// Serialize needs Items set first.
        /// </summary>
        public DfuPartitionTable Initialize()
        {
            Items = new DfuPartitionTableItem[10];
            Header = new DfuPartitionTableHeader();
            return this;
        }

        public byte[] Serialize()
        {
            var stream = new MemoryStream();

            var headerData = StructConversion.ToBytes(Header);
            stream.Write(headerData, 0, headerData.Length);

            foreach (var item in Items)
            {
                var itemData = StructConversion.ToBytes(item);
                stream.Write(itemData, 0, itemData.Length);
            }

            // The CRC covers the header and all 10 slots, including unused default ones.
            stream.WriteUint32(StmCRC32.Calculate(stream.ToArray(), uint.MaxValue));
            return stream.ToArray();
        }
    }
}
