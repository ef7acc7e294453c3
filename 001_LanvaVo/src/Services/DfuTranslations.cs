/*
 * Serializes translation blobs as a header with their count and lengths, then the blobs themselves
 * in the same order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;

namespace LanvaVo.Services
{
    internal struct DfuTranslations
    {
        public IEnumerable<byte[]> Items;

        public byte[] Serialize()
        {
            var mem = new MemoryStream();

            // Items is enumerated twice, once for lengths and once for data, so it must yield the
            // same bytes both times.
            var header = new DfuTranslationsHeader()
            {
                Items = Items.Select(i => new DfuTranslationItem() { Length = i.Length }).ToArray()
            };
            var headerbytes = header.Serialize();
            mem.Write(headerbytes);

            Items.ForEach(i => mem.Write(i));
            return mem.ToArray();
        }
    }
}
