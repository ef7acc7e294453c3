/*
 * Holds six on/off weather and shelter flags plus an Unsupported marker, and moves them between
 * two forms. ToString and Parse use comma-separated ones and zeros. Serialize and Deserialize use
 * tagged boolean fields in a BinarySerializer structure. Each flag is tagged with its matching
 * ParametryGrzania value, so both serialization methods must use the same tag for a flag.
 * Unsupported travels only in the text form.
 */
using System;
using LanvaVo.Services;

namespace LanvaVo.Device
{
    public class OutdoorConditions : IOutdoorConditions
    {
        public bool Slonce { get; set; }
        public bool SniegDeszcz { get; set; }
        public bool Wiatr { get; set; }
        public bool Parasol { get; set; }
        public bool Namiot { get; set; }
        public bool Ogrzewanie { get; set; }
        public bool Unsupported { get; set; }

        public override string ToString()
        {
            string str = "";

            // Unsupported overrides the flags: the text is just "n" whatever they hold.
            if (Unsupported)
                str = "n";
            else
            {
                // Flags are written in a fixed order, e.g. only Slonce and Parasol set gives
                // "1,0,0,1,0,0"; Parse reads the same positions.
                str += Slonce ? "1," : "0,";
                str += SniegDeszcz ? "1," : "0,";
                str += Wiatr ? "1," : "0,";
                str += Parasol ? "1," : "0,";
                str += Namiot ? "1," : "0,";
                str += Ogrzewanie ? "1" : "0";
            }

            return str;
        }

        public static OutdoorConditions Parse(string str)
        {
            // Null input yields null rather than an empty object.
            if (str == null)
                return null;

            OutdoorConditions oc = new OutdoorConditions();

            if (str == "n") oc.Unsupported = true;
            else
            {
                // Expects at least six comma-separated fields, and any field other than exactly
                // "1" reads as false.
                string[] vals = str.Split(',');
                oc.Slonce = vals[0] == "1";
                oc.SniegDeszcz = vals[1] == "1";
                oc.Wiatr = vals[2] == "1";
                oc.Parasol = vals[3] == "1";
                oc.Namiot = vals[4] == "1";
                oc.Ogrzewanie = vals[5] == "1";
            }

            return oc;
        }

        #region Serialization

        /// <summary>
        /// Opens a struct under id, writes the six flags and closes it with WriteEndData; id
        /// defaults to 0.
        /// </summary>
        public void Serialize(BinarySerializer ser, byte id = 0)
        {
            ser.WriteBeginStruct(id);
            ser.WriteDataBool((byte)ParametryGrzania.Slonce, Slonce);
            ser.WriteDataBool((byte)ParametryGrzania.SniegDeszcz, SniegDeszcz);
            ser.WriteDataBool((byte)ParametryGrzania.Wiatr, Wiatr);
            ser.WriteDataBool((byte)ParametryGrzania.Parasol, Parasol);
            ser.WriteDataBool((byte)ParametryGrzania.Namiot, Namiot);
            ser.WriteDataBool((byte)ParametryGrzania.Ogrzewanie, Ogrzewanie);
            ser.WriteEndData();
        }

        /// <summary>
        /// Reads the same tags Serialize writes, and Unsupported is left unchanged.
        /// </summary>
        public void Deserialize(SerializableStruct data)
        {
            Slonce = data.GetData<bool>((byte)ParametryGrzania.Slonce);
            SniegDeszcz = data.GetData<bool>((byte)ParametryGrzania.SniegDeszcz);
            Wiatr = data.GetData<bool>((byte)ParametryGrzania.Wiatr);
            Parasol = data.GetData<bool>((byte)ParametryGrzania.Parasol);
            Namiot = data.GetData<bool>((byte)ParametryGrzania.Namiot);
            Ogrzewanie = data.GetData<bool>((byte)ParametryGrzania.Ogrzewanie);
        }
        #endregion
    }
}
