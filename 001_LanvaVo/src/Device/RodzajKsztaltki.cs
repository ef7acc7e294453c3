/*
 * Wraps a byte fitting-type code and turns it into a localized name. The name is looked up in the
 * Lang resources under "Ksztaltka_" plus the number. The static bytes list the known codes, and
 * the conversion operators let a code pass to and from a plain byte.
 */
using LanvaVo.Resources;

namespace LanvaVo.Device
{
    public class RodzajKsztaltki : ILanguageString
    {
        private readonly byte _value;

        public static implicit operator byte(RodzajKsztaltki rk)
        {
            return rk._value;
        }

        public static explicit operator RodzajKsztaltki(byte value)
        {
            return new RodzajKsztaltki(value);
        }

        public RodzajKsztaltki(byte val)
        {
            _value = val;
        }

        public override string ToString()
        {
            // Code 3 looks up "Ksztaltka_3"; a missing resource gives an empty string.
            string val = Lang.ResourceManager.GetString(string.Format("Ksztaltka_{0}", _value));
            return val ?? (val = "");
        }

        public string ToString(string language)
        {
            // Unlike the parameterless overload, this returns null when the key is missing. A null
            // language uses the current UI culture.
            string val = Lang.ResourceManager.GetString(string.Format("Ksztaltka_{0}", _value),
                                                        language != null ? new System.Globalization.CultureInfo(language) : null);
            return val;
        }
        #region Rodzaj_kształtki

        public static byte MUFA = 0;
        public static byte KOLANO = 1;
        public static byte TROJNIK = 2;
        public static byte REDUKCJA = 3;
        public static byte SIODLO = 4;
        public static byte ZASLEPKA = 5;
        public static byte TROJNIK_SIOD_NAW = 6;
        public static byte REKAW = 7;
        public static byte MUFA_BIFILAR = 8;
        public static byte ADAPTER_PE_STAL = 9;
        public static byte ADAPTER_PE_MOSIADZ = 10;
        public static byte ERROR = 11;
        #endregion

    }
}
