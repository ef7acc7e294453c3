/*
 * Records six yes/no flags and writes them as booleans into the id-tagged binary form, with
 * ToString giving a compact 0/1 listing.
 */
using LanvaVo.Services;
using System;

namespace LanvaVo.Device.Parameters
{
    public struct PogodaOchrona
    {
        public bool Slonce { get; set; }
        public bool SniegDeszcz { get; set; }
        public bool Wiatr { get; set; }
        public bool Parasol { get; set; }
        public bool Namiot { get; set; }
        public bool Ogrzewanie { get; set; }

        public void Serialize(BinarySerializer ser, Byte id = 0)
        {
            // Writes ids 1 and 3 through 7 between WriteBeginStruct and WriteEndData, and a reader
            // must use these same ids.
            ser.WriteBeginStruct(id);
            ser.WriteDataBool(1, Slonce);
            ser.WriteDataBool(3, SniegDeszcz);
            ser.WriteDataBool(4, Wiatr);
            ser.WriteDataBool(5, Parasol);
            ser.WriteDataBool(6, Namiot);
            ser.WriteDataBool(7, Ogrzewanie);
            ser.WriteEndData();
        }

        public void Deserialize(SerializableStruct data)
        {
        }

        public override string ToString()
        {
            // Each flag prints as 0 or 1, so "{1,0,0,1,0,0}" means only Slonce and Parasol are
            // set.
            return "{" + Convert.ToByte(Slonce).ToString() +
            "," + Convert.ToByte(SniegDeszcz).ToString() +
            "," + Convert.ToByte(Wiatr).ToString() +
            "," + Convert.ToByte(Parasol).ToString() +
            "," + Convert.ToByte(Namiot).ToString() +
            "," + Convert.ToByte(Ogrzewanie).ToString() +
            "}";
        }
    }
}
