/*
 * Declares, nested in the partial ZEXN4000Device class, the property contract a weld record
 * exposes, plus four enums. The interface only names properties, and nothing here fills them. The
 * two status enums are byte-backed with implicit values counting up from zero, so declaration
 * order alone fixes the number each member carries.
 */
using Microsoft.Expression.Drawing.Core;
using LanvaVo.Resources;
using LanvaVo.Tools;
using LanvaVo.Tools.Parsers;
using System;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LanvaVo.Device
{
    public partial class ZEXN4000Device : DeviceBase
    {
        /// <summary>
        /// Every member is a read-write property, so an implementer must allow each one to be set.
        /// The three underscore-prefixed members sit apart from the per-weld readings that follow.
        /// </summary>
        public interface IZexn4000Weld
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
            double WeldFittingResistance { get; set; }
            TimeSpan WeldingTime { get; set; }
            TimeSpan CoolingTime { get; set; }
            ILanguageString WeldFitting { get; set; }
            string WeldFittingManufacturer { get; set; }
            string SetupMethod { get; set; }
            string Material { get; set; }
            string Norm { get; set; }

            double EnvironmentTemp { get; set; }
            double InputPowerVoltage { get; set; }
            string InputPowerSource { get; set; }

            int ErrorCode { get; set; }
            ILanguageString ErrorCodeText { get; set; }
            bool CalibrationValidity { get; set; }
            bool AlignerUsed { get; set; }
            bool PipeScraped { get; set; }

            ILanguageString TraceabilityCodes { get; set; }
            string WeldDescription { get; set; }

            OutdoorConditions OutdoorConditions { get; set; }
            Location Location { get; set; }
            /// <summary>
            /// Unlike the other numeric readings, OutputEnergy is nullable, so a record can leave
            /// it without a value.
            /// </summary>
            double? OutputEnergy { get; set; }
        }

        /// <summary>
        /// Backed by byte, with OK as 0, PrzerwanoZgrzewanie as 1 and PrzerwanoStudzenie as 2.
        /// Inserting or reordering members shifts these numbers.
        /// </summary>
        public enum StatusGlowny : byte
        {
            OK,
            PrzerwanoZgrzewanie,
            PrzerwanoStudzenie,
        }

        /// <summary>
        /// Byte-backed, with eight members numbered 0 through 7 in declaration order, and OK as 0.
        /// </summary>
        public enum StatusPomocniczy : byte
        {
            OK,
            PrzerwanoPrzezUzytkownika,
            ZwarcieKsztaltki,
            RozlaczenieKsztaltki,
            ZanikNapieciaSieci,
            WysokaTempUrzadzenia,
            BlednaKsztaltka,
            WysokieNapiecieSieci
        }

        /// <summary>
        /// Unlike the two status enums, this uses the default int backing, and Manualnie is 0.
        /// </summary>
        public enum TypWprowadzania
        {
            Manualnie,
            Barkod_Skaner,
            Barkod_Recznie,
            JakOstatnio,
        }

        public enum SupplyType
        {
            Mains,
            Generator,
        }
    }
}
