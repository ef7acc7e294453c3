/*
 * Groups process settings: index bytes, numeric settings, three boolean flags and a nested
 * ObnizanieCisnieniaConfig with two byte times and two doubles. The constructor creates the nested
 * object, so it is not null right after construction. Serialize and Deserialize have the same
 * signatures as in the other serializable classes here.
 */
namespace LanvaVo.Device
{
    using LanvaVo.Services;

    public class SettingsProces
    {
        public byte SrednicaIdx { get; set; }
        public byte SDRIdx { get; set; }
        public byte MaterialIdx { get; set; }
        public byte UrzadzeniaIdx { get; set; }
        public ushort TemperaturaPlyty { get; set; }
        public byte SprawnoscSilownika { get; set; }
        /// <summary>
        /// Signed, so the correction can be negative, within -128 to 127.
        /// </summary>
        public sbyte KorektaTemperatury { get; set; }
        public ushort PrzetwornikPrzelicznik { get; set; }
        public byte OperatorIDx { get; set; }
        public byte BudowaIDx { get; set; }
        public bool AutoWyjeciePlyty { get; set; }
        public bool UzytTempWybranej { get; set; }
        public bool GrzeniePrzyFrezowaniu { get; set; }
        public byte CzasOdjazdu { get; set; }

        public ObnizanieCisnieniaConfig ObnizanieCisnieniaUstawienia { get; set; }

        public SettingsProces()
        {
            // Creating the nested config here lets callers set its fields at once without a null
            // check.
            this.ObnizanieCisnieniaUstawienia = new ObnizanieCisnieniaConfig();
        }

        public void Serialize(BinarySerializer ser, byte id = 0)
        {
        }
        public void Deserialize(SerializableStruct data)
        {
        }
    }

    public class ObnizanieCisnieniaConfig
    {
        public byte CzasOtwarciaMin { get; set; }
        public byte CzasOtwarciaMax { get; set; }
        public double Proporcja { get; set; }
        public double CisnienieObnizania { get; set; }
    }
}
