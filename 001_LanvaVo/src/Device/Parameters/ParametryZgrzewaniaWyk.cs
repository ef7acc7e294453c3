/*
 * Holds a second set of welding values and converts them to and from the same id-tagged binary
 * form. Deserialize reads ids 1 to 13 unconditionally, with no optional fields. Serialize writes
 * the same ids between WriteBeginStruct and WriteEndData, and a reader depends on those ids
 * staying fixed.
 */
using System;
using LanvaVo.Services;

namespace LanvaVo.Device.Parameters
{
    public struct ParametryZgrzewaniaWyk
    {
        public float B { get; set; }
        public float PI { get; set; }
        public float PII { get; set; }
        public float PIII { get; set; }
        public float Pmin { get; set; }
        public float Pf { get; set; }
        public TimeSpan t1 { get; set; }
        public TimeSpan t2 { get; set; }
        public TimeSpan t3 { get; set; }
        public TimeSpan t4 { get; set; }
        public TimeSpan t5 { get; set; }
        public UInt16 TempPlytyMax { get; set; }
        public UInt16 TempPlytyMin { get; set; }

        public static ParametryZgrzewaniaWyk Deserialize(Services.SerializableStruct s)
        {
            ParametryZgrzewaniaWyk parametry = new ParametryZgrzewaniaWyk();
            // Decimal values arrive as doubles and are narrowed to float.
            parametry.B = (float)s.GetData<double>(1);
            parametry.PI = (float)s.GetData<double>(2);
            parametry.PII = (float)s.GetData<double>(3);
            parametry.PIII = (float)s.GetData<double>(4);
            parametry.Pmin = (float)s.GetData<double>(5);
            parametry.Pf = (float)s.GetData<double>(6);
            // t1, t2 and t5 are whole seconds in 16 bits, and t3 and t4 are whole seconds in 8
            // bits. Unlike ParametryZgrzewania, t5 here is in seconds, not minutes.
            parametry.t1 = TimeSpan.FromSeconds(s.GetData<ushort>(7));
            parametry.t2 = TimeSpan.FromSeconds(s.GetData<ushort>(8));
            parametry.t3 = TimeSpan.FromSeconds(s.GetData<byte>(9));
            parametry.t4 = TimeSpan.FromSeconds(s.GetData<byte>(10));
            parametry.t5 = TimeSpan.FromSeconds(s.GetData<ushort>(11));
            parametry.TempPlytyMax = s.GetData<ushort>(12);
            parametry.TempPlytyMin = s.GetData<ushort>(13);
            return parametry;
        }

        public void Serialize(BinarySerializer ser, Byte id = 0)
        {
            ser.WriteBeginStruct(id);
            ser.WriteDataDoublePC(1, B);
            ser.WriteDataDoublePC(2, PI);
            ser.WriteDataDoublePC(3, PII);
            ser.WriteDataDoublePC(4, PIII);
            ser.WriteDataDoublePC(5, Pmin);
            ser.WriteDataDoublePC(6, Pf);
            // Casting TotalSeconds drops fractions. The 8-bit fields hold at most 255 s for t3 and
            // t4, and the 16-bit fields hold at most 65535 s for the other times.
            ser.WriteDataU16(7, (UInt16)t1.TotalSeconds);
            ser.WriteDataU16(8, (UInt16)t2.TotalSeconds);
            ser.WriteDataU8(9, (byte)t3.TotalSeconds);
            ser.WriteDataU8(10, (byte)t4.TotalSeconds);
            ser.WriteDataU16(11, (UInt16)t5.TotalSeconds);
            ser.WriteDataU16(12, TempPlytyMax);
            ser.WriteDataU16(13, TempPlytyMin);
            ser.WriteEndData();
        }

        /// <summary>
        /// Times print through TimeSpan.ToString, giving "00:01:30" for 90 s rather than plain
        /// seconds as in ParametryZgrzewania.
        /// </summary>
        public override string ToString()
        {
            return "{" + B.ToString() +
            "," + PI.ToString() +
            "," + PII.ToString() +
            "," + PIII.ToString() +
            "," + Pmin.ToString() +
            "," + Pf.ToString() +
            "," + t1.ToString() +
            "," + t2.ToString() +
            "," + t3.ToString() +
            "," + t4.ToString() +
            "," + t5.ToString() +
            "," + TempPlytyMax.ToString() +
            "," + TempPlytyMin.ToString() +
            "}";
        }
    }
}
