/*
 * Writes the item count, then each item's length, as 32-bit integers. For example, two items of 10
 * and 20 bytes give 2, 10 and 20.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;

namespace LanvaVo.Services
{
    internal struct DfuTranslationsHeader
    {
        public ICollection<DfuTranslationItem> Items;

        public byte[] Serialize()
        {
            var mem = new MemoryStream();
            mem.WriteInt32(Items.Count);
            Items.ForEach(item => mem.WriteInt32(item.Length));
            return mem.ToArray();
        }
    }
}
