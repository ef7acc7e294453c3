/*
 * Groups traceability codes for a fitting and two further elements, each a TraceabilityCode tagged
 * with its TraceabilityElement. The codes can be filled from a TraceabilityItems set, written to
 * and read from a nested BinarySerializer structure, and rendered as text lines. The outer struct
 * holds one sub-struct per element, each with code, length and status tags, so Serialize and
 * Deserialize must agree on these ids. Only entries whose status is Entered appear in the text
 * output.
 */
using System;
using LanvaVo.Services;

namespace LanvaVo.Device
{
    /// <summary>
    /// Plain holder for item data to copy into a TraceabilityCodes; the copying constructor accepts
    /// a null Element2.
    /// </summary>
    public class TraceabilityItems
    {
        public TraceabilityItem Fitting;
        public TraceabilityItem Element1;
        public TraceabilityItem Element2;
    }

    public class TraceabilityCodes : ILanguageString
    {
        #region Kod_Sledzenia_Kształtki
        public TraceabilityCode Ksztaltka { get; set; }

        #endregion

        #region Kod_Sledzenia_Drutu_Siodla_1
        public TraceabilityCode Element1 { get; set; }

        #endregion

        #region Kod_Sledzenia_Drutu_Siodla_2
        public TraceabilityCode Element2 { get; set; }

        #endregion

        /// <summary>
        /// True when at least one of the three codes reports a value.
        /// </summary>
        public bool HasValue
        {
            get { return Ksztaltka.HasValue || Element1.HasValue || Element2.HasValue; }
        }

        /// <summary>
        /// Creates all three codes so later steps can set their fields directly.
        /// </summary>
        public TraceabilityCodes()
        {
            Ksztaltka = new TraceabilityCode(TraceabilityElement.Ksztaltka);
            Element1 = new TraceabilityCode(TraceabilityElement.Element_I);
            Element2 = new TraceabilityCode(TraceabilityElement.Element_II);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the codes exist before copying. Fitting and
        /// Element1 are read without null checks, so both must be set. Only Element2 is optional,
        /// and it keeps its defaults when null.
        /// </summary>
        public TraceabilityCodes(TraceabilityItems items)
            : this()
        {
            if (items != null)
            {
                Ksztaltka.Code = items.Fitting.Code;
                // The cast to ushort keeps only the low 16 bits in an unchecked context, e.g.
                // 65536 becomes 0.
                Ksztaltka.Length = (ushort) items.Fitting.Length;
                Ksztaltka.Status = items.Fitting.Status;
                Element1.Code = items.Element1.Code;
                Element1.Length = (ushort) items.Element1.Length;
                Element1.Status = items.Element1.Status;
                if (items.Element2 != null)
                {
                    Element2.Code = items.Element2.Code;
                    Element2.Length = (ushort)items.Element2.Length;
                    Element2.Status = items.Element2.Status;
                }
            }
        }

        #region Serialization
        /// <summary>
        /// Writes all three element sub-structs even when a code is empty. Each sub-struct is
        /// closed by its own WriteEndData, and a final WriteEndData closes the outer struct, so
        /// every begin has one matching end.
        /// </summary>
        public void Serialize(BinarySerializer ser, byte id)
        {
            ser.WriteBeginStruct(id);
            ser.WriteBeginStruct((byte)TraceabilityElement.Ksztaltka);
            ser.WriteDataStringACSII((byte)TraceabilityDataID.Kod, Ksztaltka.Code);
            ser.WriteData((byte)TraceabilityDataID.Dlugosc, Ksztaltka.Length);
            ser.WriteData((byte)TraceabilityDataID.Status, (byte)Ksztaltka.Status);
            ser.WriteEndData();

            ser.WriteBeginStruct((byte)TraceabilityElement.Element_I);
            ser.WriteDataStringACSII((byte)TraceabilityDataID.Kod, Element1.Code);
            ser.WriteData((byte)TraceabilityDataID.Dlugosc, Element1.Length);
            ser.WriteData((byte)TraceabilityDataID.Status, (byte)Element1.Status);
            ser.WriteEndData();

            ser.WriteBeginStruct((byte)TraceabilityElement.Element_II);
            ser.WriteDataStringACSII((byte)TraceabilityDataID.Kod, Element2.Code);
            ser.WriteData((byte)TraceabilityDataID.Dlugosc, Element2.Length);
            ser.WriteData((byte)TraceabilityDataID.Status, (byte)Element2.Status);
            ser.WriteEndData();

            ser.WriteEndData();
        }

        public void Deserialize(SerializableStruct ser)
        {
            // A null struct leaves the codes as they are.
            if (ser == null)
                return;

            SerializableStruct sf = ser.GetData<SerializableStruct>((byte)TraceabilityElement.Ksztaltka);
            Ksztaltka.Code = sf.GetData<string>((byte)TraceabilityDataID.Kod);
            // Reading the length as object and converting it accepts any stored numeric type;
            // Convert.ToUInt16 throws if the value falls outside 0 to 65535.
            Ksztaltka.Length = Convert.ToUInt16(sf.GetData<object>((byte)TraceabilityDataID.Dlugosc));
            // Status is optional in the data; when it is absent, the code keeps its previous
            // status.
            if (sf.ExistsID((byte) TraceabilityDataID.Status))
                Ksztaltka.Status = (TraceabilityItemStatus)sf.GetData<byte>((byte) TraceabilityDataID.Status);

            // Each element sub-struct is read without a null check, so all three must be present.
            sf = ser.GetData<SerializableStruct>((byte) TraceabilityElement.Element_I);
            Element1.Code = sf.GetData<string>((byte) TraceabilityDataID.Kod);
            Element1.Length = Convert.ToUInt16(sf.GetData<object>((byte) TraceabilityDataID.Dlugosc));
            if (sf.ExistsID((byte) TraceabilityDataID.Status))
                Element1.Status = (TraceabilityItemStatus)sf.GetData<byte>((byte) TraceabilityDataID.Status);

            sf = ser.GetData<SerializableStruct>((byte) TraceabilityElement.Element_II);
            Element2.Code = sf.GetData<string>((byte) TraceabilityDataID.Kod);
            Element2.Length = Convert.ToUInt16(sf.GetData<object>((byte) TraceabilityDataID.Dlugosc));
            if (sf.ExistsID((byte) TraceabilityDataID.Status))
                Element2.Status = (TraceabilityItemStatus)sf.GetData<byte>((byte)TraceabilityDataID.Status);
        }
        #endregion

        public override string ToString()
        {
            string str = string.Empty;

            // Only Entered codes are listed, each followed by CRLF.
            if (Ksztaltka.Status == TraceabilityItemStatus.Entered)
                str += string.Format("{0}\r\n", Ksztaltka);
            if (Element1.Status == TraceabilityItemStatus.Entered)
                str += string.Format("{0}\r\n", Element1);
            if (Element2.Status == TraceabilityItemStatus.Entered)
                str += string.Format("{0}\r\n", Element2);

            // Strips the last CRLF, e.g. two entries "A\r\nB\r\n" become "A\r\nB". With nothing
            // entered, the result stays empty.
            if (str.Length > 0)
                str = str.Remove(str.Length - 2);

            return str;
        }

        /// <summary>
        /// Same as ToString, but formats each code for the given language.
        /// </summary>
        public string ToString(string language)
        {
            string str = string.Empty;

            if (Ksztaltka.Status == TraceabilityItemStatus.Entered)
                str += Ksztaltka.ToString(language) + "\r\n";
            if (Element1.Status == TraceabilityItemStatus.Entered)
                str += Element1.ToString(language) + "\r\n";
            if (Element2.Status == TraceabilityItemStatus.Entered)
                str += Element2.ToString(language) + "\r\n";

            if (str.Length > 0)
                str = str.Remove(str.Length - 2);

            return str;
        }
    }
}
