/*
 * Defines the enums and the weld record contract used by the ZEXN800 device, plus a parser that
 * fills such a record from serialized data. Parse deserializes one Zgrzew and copies its fields
 * onto the caller's result object through IZexn800Weld, rounding or reformatting several of them.
 * It resolves the fitting manufacturer's name from the traceability database and returns the same
 * object it was given.
 */
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using System;
using System.Linq;
using System.Windows;

namespace LanvaVo.Device
{
    public partial class ZEXN800Device : DeviceBase, ITextDevice, IProgressAction
    {
        #region Definicje typów

        /// <summary>
        /// The values are explicit; Parse only compares against Manualnie when it picks the setup
        /// method letter.
        /// </summary>
        public enum TypWprowadzania
        {
            None = 0,
            Manualnie = 1,
            Barkod_Skaner = 2,
            Barkod_Recznie = 3,
            JakOstatnio = 4
        }

        /// <summary>
        /// Byte-backed, like StatusPomocniczy and SupplyType.
        /// </summary>
        public enum StatusGlowny : byte
        {
            OK,
            PrzerwanoZgrzewanie,
            PrzerwanoStudzenie
        }

        public enum StatusPomocniczy : byte
        {
            OK,
            PrzerwanoPrzezUzytkownika,
            ZwarcieKsztaltki,
            RozlaczenieKsztaltki,
            ZanikNapieciaSieci,
            WysokaTempUrzadzenia,
            BlednaKsztaltka,
            WysokieNapiecieSieci,
            CzestotliwoscSieciPozaZakresem,
            TempOtoczeniaPozaZakresem
        }

        public enum ThreeState
        {
            Disabled = 0,
            Off = 1,
            On = 2
        }

        public enum SupplyType : byte
        {
            Mains,
            Generator
        }

        /// <summary>
        /// The record shape the parser writes into; the underscore-prefixed members hold the
        /// deserialized weld and flags derived from it, not display values.
        /// </summary>
        public interface IZexn800Weld
        {
            bool _HasError { get; set; }
            bool _HasDetails { get; set; }
            Zgrzew _Weld { get; set; }
            int Number { get; set; }
            DateTime Date { get; set; }
            string Operator { get; set; }
            string ConstructionSite { get; set; }
            int DnI { get; set; }
            int DnII { get; set; }
            string Dn { get; set; }
            double WeldingVoltage { get; set; }
            double WeldingCurrent { get; set; }
            TimeSpan WeldingTime { get; set; }
            TimeSpan CoolingTime { get; set; }
            ILanguageString WeldFitting { get; set; }
            string WeldFittingManufacturer { get; set; }
            string SetupMethod { get; set; }
            double EnvironmentTemp { get; set; }
            double InputPowerVoltage { get; set; }
            string InputPowerSource { get; set; }
            int ErrorCode { get; set; }
            string ErrorCodeText { get; set; }
            bool CalibrationValidity { get; set; }
            bool AlignerUsed { get; set; }
            ILanguageString TraceabilityCodes { get; set; }
            Location Location { get; set; }
        }

        #endregion Definicje typów

        #region Parsowanie zgrzewu

        public class Zexn800WeldParser
        {
            #region Methods

            /// <summary>
            /// The caller supplies result, which must implement IZexn800Weld at run time or the
            /// assignment to item fails; item and result are the same object, so values set through
            /// item can be read back through result.
            /// </summary>
            public static dynamic Parse(SerializableStruct data, ref dynamic result)
            {
                var weld = Zgrzew.Deserialize(data);

                IZexn800Weld item = result;
                item._Weld = weld;
                item.Number = weld.Numer;
                item.Date = weld.DataWykonania;
                item.Operator = weld.Operator.Code;
                item.ConstructionSite = weld.Budowa.Code;
                item.DnI = weld.Parametry.SrednicaI;
                item.DnII = weld.Parametry.SrednicaII;
                // Reads the diameters assigned just above, so it must come after them: DnI 110
                // with DnII 0 gives "110", and DnI 110 with DnII 90 gives "110/90".
                item.Dn = result.DnII == 0 ? string.Format("{0}", result.DnI) : string.Format("{0}/{1}", result.DnI, result.DnII);
                item.WeldingVoltage = Math.Round(weld.ParametryWyk.NapiecieZgrzewania, 1);
                item.WeldingCurrent = Math.Round(weld.ParametryWyk.PradZgrzewania, 1);
                item.WeldingTime = weld.ParametryWyk.CzasGrzania;
                // Truncates to whole minutes, so a cooling time of 7 min 45 s is stored as 7 min.
                item.CoolingTime = TimeSpan.FromMinutes((int)weld.ParametryWyk.CzasStudzenia.TotalMinutes);
                item.WeldFitting = weld.Parametry.Ksztaltka;
                // Looks up the manufacturer by code in the traceability database resolved through
                // the service locator; if no entry matches, the raw code is kept instead.
                item.WeldFittingManufacturer = (Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<ITraceabilityDataBase>().Manufacturers.FirstOrDefault(prod => prod.Code == weld.Parametry.ProducentKod)?.Name) ?? weld.Parametry.ProducentKod;
                item.EnvironmentTemp = Math.Round(weld.ParametryWyk.TempZewnetrzna, 1);
                item.InputPowerVoltage = Math.Round((double)weld.ParametryWyk.NapiecieSieci, 1);
                item.InputPowerSource = weld.Zasilanie.ToString();
                // The numeric status and its text form are stored separately; the cast keeps only
                // the byte value of Status.
                item.ErrorCode = (byte)weld.Ocena.Status;
                item.ErrorCodeText = weld.Ocena.ToString();
                item._HasError = weld.Ocena.HasError;
                item.CalibrationValidity = weld.Kalibracja;
                item.AlignerUsed = weld.Parametry.UzytoCentrator;
                // Only Manualnie yields "M"; None, both barcode modes and JakOstatnio all yield
                // "A".
                item.SetupMethod = weld.Parametry.Wprowadzanie == TypWprowadzania.Manualnie ? "M" : "A";
                item.TraceabilityCodes = weld.KodyTraceability;
                item.Location = weld.Lokalizacja;
                // Details are flagged when either the location or the traceability codes carry a
                // value.
                item._HasDetails = weld.Lokalizacja.HasValue || weld.KodyTraceability.HasValue;
                return result;
            }

            #endregion Methods
        }

        #endregion Parsowanie zgrzewu
    }
}
