/*
 * Reads input-voltage statistics from a SerializableStruct whose field 2 is a nested struct: its
 * field 1 is the lowest voltage, its field 2 the bucket width, and each ID 3 entry is one bucket.
 * Buckets become StatisticsItem ranges in the order they appear. If field 2 is absent, nothing is
 * changed.
 */
using LanvaVo.Services;
using LanvaVo.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LanvaVo.Device
{
    public class StatisticsItem
    {
        public StatisticsType Type { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public uint Count { get; set; }
        public DateTime? FirstTimeStamp { get; set; }
        public DateTime? LastTimeStamp { get; set; }
    }

    public class ZEXN800Statistics
    {
        public ushort VoltageMin { get; set; }
        public byte VoltageStep { get; set; }
        public IList<StatisticsItem> Items { get; set; }

        public void Deserialize(SerializableStruct ser)
        {
            if (ser.ExistsID(2))
            {
                var list = ser.GetData<SerializableStruct>((byte)2);
                // Entries with ID 3 keep their stored order, and Cast throws InvalidCastException
                // if one is not a SerializableStruct.
                var items = list.Data.Where(d => d.Header.ID == 3).Select(d => d.Value).Cast<SerializableStruct>().ToList();
                VoltageMin = list.GetData<ushort>((byte)1);
                VoltageStep = list.GetData<byte>((byte)2);
                var i = 0;
                var o = new ObservableCollection<StatisticsItem>();
                foreach (var item in items)
                {
                    // Field 1 of a bucket is its count; when it is zero, fields 2 and 3 are not
                    // read and both timestamps stay null.
                    var count = item.GetData<uint>((byte)1);
                    // Bounds are computed in int, so byte-sized steps do not overflow, and
                    // neighbouring buckets share an edge; for example, with min 180 and step 5,
                    // bucket i=2 covers 190 to 195.
                    var v = new StatisticsItem()
                    {
                        Type = StatisticsType.InputVoltage,
                        Count = count,
                        MinValue = VoltageMin + i * VoltageStep,
                        MaxValue = VoltageMin + i * VoltageStep + VoltageStep,
                        FirstTimeStamp = count > 0 ? item.GetData<SerializableStruct>((byte)2).Cast<DateTime>() : (DateTime?)null,
                        LastTimeStamp = count > 0 ? item.GetData<SerializableStruct>((byte)3).Cast<DateTime>() : (DateTime?)null
                    };
                    o.Add(v);
                    i++;
                }
                // Items is replaced by a new collection rather than appended to.
                Items = o;
            }
        }
    }
}
