/*
 * Holds one set of welding parameters and moves it to and from an id-tagged binary form, in which
 * each value carries a numeric id. Deserialize reads the ids from a SerializableStruct, and
 * Serialize writes the same ids between WriteBeginStruct and WriteEndData. The string properties
 * format values that may have two sizes for display. Decimal values travel as doubles and are
 * narrowed to float on read, times travel as whole seconds or minutes, and the angle travels as
 * hundredths.
 */
using System;
using LanvaVo.Services;

namespace LanvaVo.Device.Parameters
{
    public struct ParametryZgrzewania
    {
        public UInt16 Dn { get; set; }
        public float e { get; set; }
        public float A { get; set; }
        public float SDR { get; set; }
        public float h { get; set; }
        public float P1 { get; set; }
        public float P2 { get; set; }
        public float P3 { get; set; }
        public float PI { get; set; }
        public float PII { get; set; }
        public float PIII { get; set; }
        public float Pmin { get; set; }
        public float Pf { get; set; }
        public float p1 { get; set; }
        public float p2 { get; set; }
        public float p3 { get; set; }
        public TimeSpan t1 { get; set; }
        public TimeSpan t2 { get; set; }
        public TimeSpan t3 { get; set; }
        public TimeSpan t4 { get; set; }
        public TimeSpan t5 { get; set; }
        public float Bmin { get; set; }
        public float Bmax { get; set; }
        public UInt16 TempPlyty { get; set; }
        public float Kat { get; set; }
        public float Fp { get; set; }
        public UInt16 DnII { get; set; }
        public float eII { get; set; }
        public float SDRII { get; set; }

        /// <summary>
        /// Ids 1 to 26 are read unconditionally. Ids 27, 29 and 30 are read only when present, so a
        /// record without them leaves DnII, eII and SDRII at zero.
        /// </summary>
        public static ParametryZgrzewania Deserialize(Services.SerializableStruct s)
        {
            ParametryZgrzewania parametry = new ParametryZgrzewania();

            parametry.Dn = s.GetData<ushort>(1);
            parametry.e = (float)s.GetData<double>(2);
            parametry.A = (float)s.GetData<double>(3);
            parametry.SDR = (float)s.GetData<double>(4);
            parametry.h = (float)s.GetData<double>(5);
            parametry.P1 = (float)s.GetData<double>(6);
            parametry.P2 = (float)s.GetData<double>(7);
            parametry.P3 = (float)s.GetData<double>(8);
            parametry.PI = (float)s.GetData<double>(9);
            parametry.PII = (float)s.GetData<double>(10);
            parametry.PIII = (float)s.GetData<double>(11);
            parametry.Pmin = (float)s.GetData<double>(12);
            parametry.Pf = (float)s.GetData<double>(13);
            parametry.p1 = (float)s.GetData<double>(14);
            parametry.p2 = (float)s.GetData<double>(15);
            parametry.p3 = (float)s.GetData<double>(16);
            // t1 and t2 are whole seconds in 16 bits, t3 and t4 are whole seconds in 8 bits, and
            // t5 is whole minutes in 8 bits. Serialize must use the same width and unit for each
            // id.
            parametry.t1 = TimeSpan.FromSeconds(s.GetData<ushort>(17));
            parametry.t2 = TimeSpan.FromSeconds(s.GetData<ushort>(18));
            parametry.t3 = TimeSpan.FromSeconds(s.GetData<byte>(19));
            parametry.t4 = TimeSpan.FromSeconds(s.GetData<byte>(20));
            parametry.t5 = TimeSpan.FromMinutes(s.GetData<byte>(21));
            parametry.Bmin = (float)s.GetData<double>(22);
            parametry.Bmax = (float)s.GetData<double>(23);
            parametry.TempPlyty = s.GetData<ushort>(24);
            // The angle is stored as hundredths, so a raw 1250 becomes 12.5. Dividing by 100.0
            // keeps the fraction that integer division would drop.
            parametry.Kat = (float)(s.GetData<UInt16>(25) / 100.0);
            parametry.Fp = (float)s.GetData<double>(26);

            if (s.ExistsID(27))
                parametry.DnII = s.GetData<ushort>(27);
            if (s.ExistsID(29))
                parametry.eII = (float)s.GetData<double>(29);
            if (s.ExistsID(30))
                parametry.SDRII = (float)s.GetData<double>(30);

            return parametry;
        }

        public void Serialize(BinarySerializer ser, Byte id = 0)
        {
            // The caller's id opens the struct, and WriteEndData closes it, so every field write
            // must stay between these two calls.
            ser.WriteBeginStruct(id);
            ser.WriteDataU16(1, Dn);
            ser.WriteDataDoublePC(2, e);
            ser.WriteDataDoublePC(3, A);
            ser.WriteDataDoublePC(4, SDR);
            ser.WriteDataDoublePC(5, h);
            ser.WriteDataDoublePC(6, P1);
            ser.WriteDataDoublePC(7, P2);
            ser.WriteDataDoublePC(8, P3);
            ser.WriteDataDoublePC(9, PI);
            ser.WriteDataDoublePC(10, PII);
            ser.WriteDataDoublePC(11, PIII);
            ser.WriteDataDoublePC(12, Pmin);
            ser.WriteDataDoublePC(13, Pf);
            ser.WriteDataDoublePC(14, p1);
            ser.WriteDataDoublePC(15, p2);
            ser.WriteDataDoublePC(16, p3);
            // Casting TotalSeconds drops any fraction, so 90.7 s is stored as 90. The byte fields
            // hold at most 255 s for t3 and t4, and at most 255 min for t5.
            ser.WriteDataU16(17, (UInt16)t1.TotalSeconds);
            ser.WriteDataU16(18, (UInt16)t2.TotalSeconds);
            ser.WriteDataU8(19, (byte)t3.TotalSeconds);
            ser.WriteDataU8(20, (byte)t4.TotalSeconds);
            ser.WriteDataU8(21, (byte)t5.TotalMinutes);
            ser.WriteDataDoublePC(22, Bmin);
            ser.WriteDataDoublePC(23, Bmax);
            ser.WriteDataU16(24, TempPlyty);
            // Multiplying by 100 and truncating keeps two decimals: 12.345 is stored as 1234 and
            // read back as 12.34.
            ser.WriteDataU16(25, (UInt16)(Kat * 100));
            ser.WriteDataDoublePC(26, Fp);
            // Ids 27, 29 and 30 are always written, even when zero, while Deserialize treats them
            // as optional.
            ser.WriteDataU16(27, DnII);
            ser.WriteDataDoublePC(29, eII);
            ser.WriteDataDoublePC(30, SDRII);
            ser.WriteEndData();
        }

        /// <summary>
        /// Shows both sizes as "110/90" when DnII is nonzero, otherwise only Dn.
        /// </summary>
        public string DnToString
        {
            get
            {
                if (DnII != 0)
                    return string.Format("{0}/{1}", Dn, DnII);
                else
                    return Dn.ToString();
            }
        }

        public string eToString
        {
            get
            {
                // The 0.1 threshold treats a near-zero eII as no second value. The output has one
                // decimal, for example "10.0/8.2".
                if (eII > 0.1)
                    return string.Format("{0:F1}/{1:F1}", e, eII);
                else
                    return e.ToString("F1");
            }
        }

        public string SDRToString
        {
            get
            {
                // The ".#" format drops a zero decimal, so 11 prints as "11" and 17.6 prints as
                // "17.6".
                if (SDRII > 0.1)
                    return string.Format("{0:.#}/{1:.#}", SDR, SDRII);
                else
                    return string.Format("{0:.#}", SDR);
            }
        }

        /// <summary>
        /// Lists every field in id order inside braces, with t1 to t4 in seconds and t5 in minutes
        /// to match the stored units.
        /// </summary>
        public override string ToString()
        {
            return "{" + Dn.ToString() + 
            "," + e.ToString() +
            "," + A.ToString() +
            "," + SDR.ToString() +
            "," + h.ToString() +
            "," + P1.ToString() +
            "," + P2.ToString() +
            "," + P3.ToString() +
            "," + PI.ToString() +
            "," + PII.ToString() +
            "," + PIII.ToString() +
            "," + Pmin.ToString() +
            "," + Pf.ToString() +
            "," + p1.ToString() +
            "," + p2.ToString() +
            "," + p3.ToString() +
            "," + t1.TotalSeconds.ToString() +
            "," + t2.TotalSeconds.ToString() +
            "," + t3.TotalSeconds.ToString() +
            "," + t4.TotalSeconds.ToString() +
            "," + t5.TotalMinutes.ToString() +
            "," + Bmin.ToString() +
            "," + Bmax.ToString() +
            "," + TempPlyty.ToString() +
            "," + Kat.ToString() +
            "," + Fp.ToString() +
            "," + DnII.ToString() +
            "," + eII.ToString() +
            "," + SDRII.ToString() +
            "}";
        }
    }
}
