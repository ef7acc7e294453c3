/*
 * Writes a DateTime as a struct to the nested format: year as U16 under ID 1, then month, day,
 * hour, minute and second as U8 under IDs 2 to 6. Milliseconds are dropped.
 */
using System;

namespace LanvaVo.Services
{
  public static class BinarySerializerExt
  {
    public static void Serialize(this DateTime dt, BinarySerializer ser, byte id = 0)
    {
      ser.WriteBeginStruct(id);
      ser.WriteDataU16(1, (ushort)dt.Year);
      ser.WriteDataU8(2, (byte)dt.Month);
      ser.WriteDataU8(3, (byte)dt.Day);
      ser.WriteDataU8(4, (byte)dt.Hour);
      ser.WriteDataU8(5, (byte)dt.Minute);
      ser.WriteDataU8(6, (byte)dt.Second);

      ser.WriteEndData();
    }

    public static void Serialize(this DateTime? dt, BinarySerializer ser, byte id = 0)
    {
      // A null value writes nothing at all, not even an empty struct, so readers must allow the ID
      // to be absent.
      if (dt.HasValue)
      {
        DateTime d = dt.Value;
        ser.WriteBeginStruct(id);
        ser.WriteDataU16(1, (ushort)d.Year);
        ser.WriteDataU8(2, (byte)d.Month);
        ser.WriteDataU8(3, (byte)d.Day);
        ser.WriteDataU8(4, (byte)d.Hour);
        ser.WriteDataU8(5, (byte)d.Minute);
        ser.WriteDataU8(6, (byte)d.Second);

        ser.WriteEndData();
      }
    }
  }
}
