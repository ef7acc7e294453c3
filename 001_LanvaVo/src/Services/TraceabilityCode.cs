/*
 * Turns a digit-only traceability code into decoded fields, looking names up in an
 * ITraceabilityDataBase taken from the service locator. Setting Code runs the decoder, so Data
 * follows the latest code that is 26 or 40 characters long. Name is a localized resource keyed by
 * the element given to the constructor. The ToString overloads flatten everything into one " |
 * "-separated row.
 */
using System.Linq;
using Microsoft.Practices.ServiceLocation;
using LanvaVo.Device;
using LanvaVo.Resources;

namespace LanvaVo.Services
{
    public class TraceabilityCode : ILanguageString
    {
        private TraceabilityElement _element;

        private string _code;

        public TraceabilityCode(TraceabilityElement element)
        {
            this._element = element;
        }

        /// <summary>
        /// 31 entries, indexed in Decode by value/31-1 and value%31-1.
        /// </summary>
        private static readonly int[] SredniceTab = new int[] { 16, 20, 25, 32, 40, 50, 63, 75, 90, 110, 125, 140, 160, 180, 200, 225, 250, 280, 315, 355, 400, 450, 500, 560, 630, 710, 800, 900, 1000, 1200, 1400 };
        /// <summary>
        /// Ten entries, so any single digit is a valid index.
        /// </summary>
        private static readonly double[] SdrTab = new double[] { 35, 33, 26, 21, 17.6, 17, 13.6, 11, 9, 5 };

        public string Code
        {
            get => _code;
            // Decodes as soon as the value is assigned; a code of any other length leaves Data as
            // it was.
            set
            {
                _code = value;
                Decode(_code);
            }
        }

        public DecodedData Data { get; set; }

        public ushort Length { get; set; }

        public string LengthStr => string.IsNullOrEmpty(this.Code) ? "" : $"{Length}";

        public string Name => GetName();

        /// <summary>
        /// Empty when no code is set. The resource key is the element's string form. A null
        /// language leaves the choice to ResourceManager's current UI culture, and an unknown
        /// culture name throws.
        /// </summary>
        public string GetName(string language = null)
        {
            return string.IsNullOrEmpty(this.Code) ? string.Empty 
                : Lang.ResourceManager.GetString($"{this._element}", language != null ? new System.Globalization.CultureInfo(language) : null  );
        }
        
        public TraceabilityItemStatus Status { get; set; }
        public bool HasValue => !string.IsNullOrEmpty(Code);


        /// <summary>
        /// Each character is parsed on its own as a digit, so any other character throws
        /// FormatException.
        /// </summary>
        private void Decode(string code)
        {
            if (code.Length == 26 || code.Length == 40)
            {
                DecodedData d = new DecodedData();
                byte[] val = new byte[code.Length];

                for (int i = 0; i < code.Length; i++)
                {
                    val[i] = byte.Parse(code.Substring(i, 1));
                }

                var db = ServiceLocator.Current.GetInstance<ITraceabilityDataBase>();

                // Digit 0 picks the diameter scheme and is then reduced to 0–2 for the letter
                // below; for example, 4 becomes Jedna_Milimetry with 1 left.
                if (val[0] < 3)
                {
                    d.KodowanieSrednicy = TypKodowaniaSrednicy.Dwie;
                }
                else if (val[0] >= 3 && val[0] < 6)
                {
                    d.KodowanieSrednicy = TypKodowaniaSrednicy.Jedna_Milimetry;
                    val[0] -= 3;
                }
                else if (val[0] >= 6)
                {
                    d.KodowanieSrednicy = TypKodowaniaSrednicy.Jedna_Centymetry;
                    val[0] -= 6;
                }

                // Digit 2 above 2 sets KodowanieSumyKontrolnej and is reduced the same way.
                d.KodowanieSumyKontrolnej = val[2] >= 3;
                if (d.KodowanieSumyKontrolnej) val[2] -= 3;

                // Each digit pair plus 64 gives a capital letter: "0102" gives 1+64='A' and
                // 2+64='B', so "AB". An unknown code is also used as its own name.
                d.ProducentKod = string.Format("{0}{1}", (char)(val[0] * 10 + val[1] + 64), (char)(val[2] * 10 + val[3] + 64));

                d.ProducentNazwa = db.Manufacturers.FirstOrDefault((prod) => prod.Code == d.ProducentKod)?.Name ?? d.ProducentKod;

                d.RodzajElementuKod = code.Substring(4, 2);
                d.RodzajElementuNazwa = db.Components.FirstOrDefault((c) => c.Code == d.RodzajElementuKod)?.Name;

                // For Dwie, 063 gives SredniceTab[1]=20 and SredniceTab[0]=16. Otherwise the
                // number is used as it is, times ten for Jedna_Centymetry, so 025 becomes 250.
                int value = int.Parse(code.Substring(6, 3));
                if (d.KodowanieSrednicy == TypKodowaniaSrednicy.Dwie)
                {
                    d.Srednica_1 = SredniceTab[value / 31 - 1];
                    d.Srednica_2 = SredniceTab[value % 31 - 1];
                }
                else
                {
                    d.Srednica_1 = value;
                    if (d.KodowanieSrednicy == TypKodowaniaSrednicy.Jedna_Centymetry) d.Srednica_1 *= 10;
                }

                d.NumerPartii = code.Substring(9, 6);
                d.ZakladProdukcyjnyKod = code.Substring(15, 2);
                d.SDR = SdrTab[val[17]];
                d.NazwaElementuKod = string.Format("{0}{1}", (char)(val[18] * 10 + val[19] + 64), code.Substring(20, 2));
                // The name falls back to the code both when no compound is found and when the name
                // found is empty.
                var element = db.Compounds.FirstOrDefault((c) => c.Code == d.NazwaElementuKod);
                if (element != null) d.NazwaElementu = element.Name;
                else d.NazwaElementu = d.NazwaElementuKod;
                if (string.IsNullOrEmpty(d.NazwaElementu)) d.NazwaElementu = d.NazwaElementuKod;

                // Digits 22–24 are cast straight to enum values. Later digits are not read, so a
                // 40-character code decodes like a 26-character one.
                d.Sklad = (SkladMaterialu)val[22];
                d.RodzajMaterialu = (RodzajMaterialu)val[23];
                d.MRF = (WskaznikPlyniecia)val[24];

                // Assigned only after every step succeeds, so a parse or lookup that throws leaves
                // the previous Data in place.
                Data = d;
            }
        }

        public class DecodedData
        {
            public string ProducentKod { get; set; }
            public string ProducentNazwa { get; set; }
            public TypKodowaniaSrednicy KodowanieSrednicy { get; set; }
            public bool KodowanieSumyKontrolnej { get; set; }
            public string RodzajElementuKod { get; set; }
            public string RodzajElementuNazwa { get; set; }
            public double Srednica_1 { get; set; }
            public double Srednica_2 { get; set; }
            public string NumerPartii { get; set; }
            public string ZakladProdukcyjnyKod { get; set; }
            public string ZakladProdukcyjnyNazwa { get; set; }
            public double SDR { get; set; }
            public string NazwaElementuKod { get; set; }
            public string NazwaElementu { get; set; }
            public SkladMaterialu Sklad { get; set; }
            public RodzajMaterialu RodzajMaterialu { get; set; }
            public WskaznikPlyniecia MRF { get; set; }
        }

        #region Operators

        public override string ToString()
        {
            // Without decoded data, only name, length and code are shown.
            return Data is null ?
                 Name + "\t | " + LengthStr + "\t | " + Code
                : $"{Name}\t | {LengthStr}\t | {Code}\t | {Data.ProducentNazwa}\t | {Data.NazwaElementu}\t | {Data.ZakladProdukcyjnyKod}\t | {Data.NumerPartii}\t | {Data.RodzajElementuNazwa}\t | {Data.Srednica_1}\t | {Data.Srednica_2}\t | {Data.RodzajMaterialu}\t | {Data.SDR}\t | {Data.MRF}";
        }

        /// <summary>
        /// Same row as ToString(), but with the name localized to the given culture.
        /// </summary>
        public string ToString(string language)
        {
            string name = this.GetName(language );
            return Data is null ?
                 name + "\t | " + LengthStr + "\t | " + Code
                : $"{name}\t | {LengthStr}\t | {Code}\t | {Data.ProducentNazwa}\t | {Data.NazwaElementu}\t | {Data.ZakladProdukcyjnyKod}\t | {Data.NumerPartii}\t | {Data.RodzajElementuNazwa}\t | {Data.Srednica_1}\t | {Data.Srednica_2}\t | {Data.RodzajMaterialu}\t | {Data.SDR}\t | {Data.MRF}";
        }

        #endregion
    }
}
