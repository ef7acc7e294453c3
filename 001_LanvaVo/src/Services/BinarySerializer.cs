using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LanvaVo.Services
{
  /// <summary>
  /// Reads and writes the tagged format: every field is a one-byte type and a one-byte id, followed
  /// by its value. Id 254 opens a field list and id 255 closes it.
  /// </summary>
  public class BinarySerializer
  {
    public Stream Str { get; set; }

    /// <summary>
    /// When true, the ASCII string and struct writers pause 3 ms between pieces.
    /// </summary>
    public bool UseDelays { get; set; } = true;

    public BinarySerializer(Stream stream)
    {
      Str = stream;
    }

    public static BinarySerializer Create(Stream stream)
    {
      return new BinarySerializer(stream);
    }

    public static SerializableStruct Deserialize(Stream stream)
    {
      return BinarySerializer.Create(stream).Deserialize();
    }

    /// <summary>
    /// Returns before reading finishes; the struct is filled in on a worker thread and the task
    /// ends with it.
    /// </summary>
    public static Task<SerializableStruct> DeserializeAsync(Stream stream)
    {
      return BinarySerializer.Create(stream).DeserializeAsync();
    }

    public DataHeader ReadHeader()
    {
      return new DataHeader()
             {
               Type = (DataType)Str.ReadByte(),
               ID = (byte)Str.ReadByte()
             };
    }

    public byte ReadDataU8()
    {
      return (byte)Str.ReadByte();
    }

    public ushort ReadDataU16()
    {
      return (ushort)Str.ReadUint16();
    }

    public uint ReadDataU32()
    {
      return (uint)Str.ReadUint32();
    }

    public bool ReadDataBool()
    {
      return this.ReadDataU8() != 0;
    }

    /// <summary>
    /// The length prefix is one byte, so at most 255 bytes are read; a zero length reads nothing
    /// more.
    /// </summary>
    public string ReadDataStringASCI()
    {
      byte count = this.ReadDataU8();
      if (count > 0)
      {
        byte[] data = Str.ReadBuff((int)count);
        return Encoding.ASCII.GetString(data);
      }
      return "";
    }

    /// <summary>
    /// The length prefix counts bytes, not characters: 10 means 5 UTF-16 characters.
    /// </summary>
    public string ReadDataStringUNICODE()
    {
      byte count = this.ReadDataU8();
      if (count > 0)
      {
        byte[] data = Str.ReadBuff((int)count);
        return Encoding.Unicode.GetString(data);
      }
      return "";
    }

    /// <summary>
    /// The value comes from a 32-bit single-precision pattern, so only float precision survives.
    /// </summary>
    public double ReadDataDouble()
    {
      return MathEx.IEEE_754_to_float(this.ReadDataU32());
    }

    /// <summary>
    /// Reinterprets 8 bytes in the machine's native byte order as a double.
    /// </summary>
    public unsafe double ReadDataDoublePC()
    {
      byte[] buf = new byte[8];
      Str.ReadBuff(buf, 8);
      double value;
      fixed (byte* p = buf)
      {
        double* pdouble = (double*)p;
        value = *pdouble;
      }
      return value;
    }

    /// <summary>
    /// The two-byte count limits arrays to 65535 bytes.
    /// </summary>
    public byte[] ReadDataU8Array()
    {
      int count = Str.ReadUint16();
      return Str.ReadBuff(count);
    }

    /// <summary>
    /// Signed types reuse the unsigned readers and cast: 0xFF as S8 gives -1. Unknown types return
    /// null and consume no value bytes, which leaves the stream misaligned.
    /// </summary>
    public object ReadData(DataType dt)
    {
      switch (dt)
      {
        case DataType.U8:
          return ReadDataU8();
        case DataType.U16:
          return ReadDataU16();
        case DataType.U32:
          return ReadDataU32();
        case DataType.S8:
          return (sbyte)ReadDataU8();
        case DataType.S16:
          return (short)ReadDataU16();
        case DataType.S32:
          return (int)ReadDataU32();
        case DataType.BOOL:
          return ReadDataBool();
        case DataType.DOUBLE:
          return ReadDataDouble();
        case DataType.STRING_ACSI:
          return ReadDataStringASCI();
        case DataType.STRING_UNICODE:
          return ReadDataStringUNICODE();
        case DataType.DOUBLE_PC:
          return ReadDataDoublePC();

        case DataType.ARRAY:
          return ReadDataU8Array();
        default:
          return null;
      }
    }

    /// <summary>
    /// Nested lists are tracked on a stack, so depth is not limited by the call stack. A first
    /// header that is neither STRUCT nor id 254 yields an empty struct.
    /// </summary>
    public SerializableStruct Deserialize()
    {
      SerializableStruct s = new SerializableStruct();
      Stack<SerializableStruct> open = new Stack<SerializableStruct>();
      s.Header = this.ReadHeader();
      if (s.Header.Type == DataType.STRUCT || s.Header.ID == 254)
      {
        open.Push(s);
      }

      while (open.Count > 0)
      {
        SerializableStruct current = open.Peek();
        DataHeader tmpHeader = this.ReadHeader();
        // Id 255 closes the innermost open list and returns to its parent.
        if (tmpHeader.ID == 255)
        {
          open.Pop();
          continue;
        }

        // A begin marker carries no value; skipping it lets a STRUCT header be followed by its 254
        // marker.
        if (tmpHeader.ID == 254)
        {
          continue;
        }

        // Id 254 and 255 markers are written with type U8 but are caught above, so they never
        // reach here as values.
        if (tmpHeader.Type != DataType.STRUCT)
        {
          DataSerialized ds = new DataSerialized();
          ds.Header = tmpHeader;
          ds.Value = this.ReadData(tmpHeader.Type);
          current.Data.Add(ds);
        }
        else
        {
          SerializableStruct nested = new SerializableStruct();
          // The header after a STRUCT header decides whether the nested list opens. Here it is
          // consumed; at the outer level it is skipped by the 254 check.
          nested.Header = this.ReadHeader();
          DataSerialized ds = new DataSerialized();
          ds.Header = tmpHeader;
          ds.Value = nested;
          current.Data.Add(ds);
          if (nested.Header.Type == DataType.STRUCT || nested.Header.ID == 254)
          {
            open.Push(nested);
          }
        }
      }

      return s;
    }

    /// <summary>
    /// Unlike Deserialize, nested structs recurse through the synchronous reader. Callers must not
    /// touch the stream or the struct until the returned task ends.
    /// </summary>
    public Task<SerializableStruct> DeserializeAsync()
    {
      SerializableStruct s = new SerializableStruct();

      return Task.Factory.StartNew((state) =>
                            {
                              SerializableStruct s1 = (SerializableStruct)state;
                              s1.Header = this.ReadHeader();
                              if (s1.Header.Type == DataType.STRUCT || s1.Header.ID == 254)
                              {
                                while ((true))
                                {
                                  DataHeader tmpHeader = this.ReadHeader();
                                  if (tmpHeader.ID == 255)
                                  {
                                    break;
                                  }

                                  if (tmpHeader.ID == 254)
                                  {
                                    continue;
                                  }

                                  if (tmpHeader.Type != DataType.STRUCT)
                                  {
                                    DataSerialized ds = new DataSerialized();
                                    ds.Header = tmpHeader;
                                    ds.Value = this.ReadData(tmpHeader.Type);
                                    s1.Data.Add(ds);
                                  }
                                  else
                                  {
                                    DataSerialized ds = new DataSerialized();
                                    ds.Header = tmpHeader;
                                    // The recursive call reads the nested begin header itself and
                                    // stops at its own 255.
                                    ds.Value = this.Deserialize();
                                    s1.Data.Add(ds);
                                  }
                                }
                              }
                              return s1;
                            }, s);
    }

    public void WriteHeader(DataHeader header)
    {
      this.Str.WriteByte((byte)header.Type);
      this.Str.WriteByte(header.ID);
    }

    public void WriteHeader(DataType dataType, byte id)
    {
      this.WriteHeader(new DataHeader() { ID = id, Type = dataType });
    }

    public void WriteDataU8(byte id, byte data)
    {
      this.WriteHeader(DataType.U8, id);
      Str.WriteByte(data);
    }

    public void WriteDataBool(byte id, bool data)
    {
      this.WriteHeader(DataType.BOOL, id);
      Str.WriteByte((data ? (byte)1 : (byte)0));
    }

    /// <summary>
    /// Enumerates data more than once, so a lazy sequence can yield different counts.
    /// </summary>
    public void WriteDataU8Array(byte id, IEnumerable<byte> data)
    {
      this.WriteHeader(DataType.ARRAY, id);
      Str.WriteUint16((ushort)data.Count());
      Str.Write(data.ToArray(), 0, data.Count());
    }

    public void WriteDataS8(byte id, sbyte data)
    {
      this.WriteHeader(DataType.S8, id);
      Str.WriteByte((byte)data);
    }

    public void WriteDataS16(byte id, short data)
    {
      this.WriteHeader(DataType.S16, id);
      Str.WriteUint16((ushort)data);
    }

    public void WriteDataU16(byte id, ushort data)
    {
      this.WriteHeader(DataType.U16, id);
      Str.WriteUint16(data);
    }

    public void WriteDataU32(byte id, uint data)
    {
      this.WriteHeader(DataType.U32, id);
      Str.WriteUint32(data);
    }

    /// <summary>
    /// Markers use type U8 with ids 254 and 255. A real field must not use those ids, or it would
    /// be read as a marker.
    /// </summary>
    public void WriteBeginData()
    {
      this.WriteHeader(DataType.U8, 254);
    }

    public void WriteEndData()
    {
      this.WriteHeader(DataType.U8, 255);
    }

    public void WriteDataStringUNICODE(byte id, string text)
    {
      this.WriteHeader(DataType.STRING_UNICODE, id);
      if (text != null)
      {
        // The byte count prefix is one byte, so only the first 127 characters are written.
        int length = Math.Min(text.Length, byte.MaxValue / 2);
        Str.WriteByte((byte)(length * 2));
        Str.Write(Encoding.Unicode.GetBytes(text), 0, length * 2);
      }
      else
      {
        Str.WriteByte(0);
      }
    }

    public void WriteDataStringACSII(byte id, string text)
    {
      this.WriteHeader(DataType.STRING_ACSI, id);
      if (UseDelays)
      {
        System.Threading.Thread.Sleep(3);
      }
      if (text != null)
      {
        // The length prefix is one byte, so only the first 255 characters are written.
        int length = Math.Min(text.Length, byte.MaxValue);
        Str.WriteByte((byte)length);
        Str.Write(Encoding.ASCII.GetBytes(text), 0, length);
      }
      else
      {
        Str.WriteByte(0);
      }
      if (UseDelays)
      {
        System.Threading.Thread.Sleep(3);
      }
    }

    /// <summary>
    /// Writes the STRUCT header and its 254 marker. The caller must close it with WriteEndData.
    /// </summary>
    public void WriteBeginStruct(byte id)
    {
      WriteHeader(DataType.STRUCT, id);
      if (UseDelays)
      {
        System.Threading.Thread.Sleep(3);
      }

      WriteBeginData();
    }

    public void WriteDataU8Array(byte id, byte[] array)
    {
      this.WriteHeader(DataType.ARRAY, id);
      Str.WriteUint16((ushort)array.Length);
      for (int i = 0; i < array.Length; i++)
      {
        Str.WriteByte(array[i]);
      }
    }

    /// <summary>
    /// Writes the 8 bytes in native order to match ReadDataDoublePC.
    /// </summary>
    public unsafe void WriteDataDoublePC(byte id, double value)
    {
      this.WriteHeader(DataType.DOUBLE_PC, id);
      byte* ptrByte = (byte*)&value;
      Str.Write(new byte[] { *(ptrByte + 0), *(ptrByte + 1), *(ptrByte + 2), *(ptrByte + 3), *(ptrByte + 4), *(ptrByte + 5), *(ptrByte + 6), *(ptrByte + 7) }, 0, 8);
    }

    public void WriteDataDouble(byte id, double value)
    {
      this.WriteHeader(DataType.DOUBLE, id);
      // Narrows to float first, so precision beyond single is lost.
      Str.WriteUint32(MathEx.Float_To_IEEE_754((float)value));
    }

    public void WriteData(byte id, double data)
    {
      this.WriteDataDouble(id, data);
    }

    public void WriteData(byte id, byte data)
    {
      this.WriteDataU8(id, data);
    }

    public void WriteData(byte id, ushort data)
    {
      this.WriteDataU16(id, data);
    }

    /// <summary>
    /// Negative ints are written as their two's complement U32, not as S32.
    /// </summary>
    public void WriteData(byte id, int data)
    {
      this.WriteDataU32(id, (uint)data);
    }

    public void WriteData(byte id, sbyte data)
    {
      this.WriteDataS8(id, data);
    }

    public void WriteData(byte id, short data)
    {
      this.WriteDataS16(id, data);
    }

    public void WriteData(byte id, uint data)
    {
      this.WriteDataU32(id, data);
    }

    public void WriteData(byte id, bool data)
    {
      this.WriteDataBool(id, data);
    }
  }
}
