using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using Newtonsoft.Json;
using LanvaVo.Services;
using PixelFormatsConverter;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using static System.Net.Mime.MediaTypeNames;

namespace LanvaVo.Device;

public partial class BascomDevice : DeviceBase, IXmlSerializable
{
    public partial class UhenBascomWeldParser
    {
        /// <summary>
        /// Fills the dynamic result in place and returns it. Assumes at least 26 fields: indices 0
        /// to 25 are read without length checks.
        /// </summary>
        public static dynamic Parse(string s, ref dynamic result)
        {

            string[] Pieces = s.Split(';');
            DateTime parsedDateTime = DateTime.Now;
            // If the date fails to parse, TryParse overwrites the initial DateTime.Now with
            // DateTime.MinValue.
            DateTime.TryParse(Pieces[1] + "-" + Pieces[2] + "-" + Pieces[3] + " " + Pieces[4] + ":" + Pieces[5], out parsedDateTime);
            // Fields 26 and 27 are bit masks. Shorter records get 0, so every weather and shelter
            // flag comes out false.
            int ponderation = Pieces.Length > 27 ? Pieces[26].ToInt() : 0;
            int wCode = Pieces.Length > 27 ? Pieces[27].ToInt() : 0;

            // DnI;DnII
            List<string> Dns = Pieces[10].Split('x').ToList();

            // A diameter field like "110x125" gives DnI 110, DnII 125 and Dn "110/125". "110"
            // alone gives DnII null and Dn "110".
            result.Number = Pieces[0].ToInt();
            result.Date = parsedDateTime;
            result.Operator = Pieces[6];
            result.ConstructionSite = Pieces[8];
            result.EnvironmentTemp = Pieces[7].ToInt();
            result.HotplateAvgTemp = Pieces[9].ToInt();
            // A field 29 starting with "." means the requested temperature was not stored.
            // Example: an average of 236 snaps to 240.
            result.HotplateReqTemp = Pieces.Length > 29 && !Pieces[29].StartsWith(".") ? Pieces[29].ToInt() : (int)Math.Round((double)result.HotplateAvgTemp / 10d) * 10;  // if the requested temp wasn't saved as a field, take the average from the log as the requested temp ensuring that the value is snapped to an integer multiple of 10
            result.HotplateMinTemp = Pieces.Length > 30 && !Pieces[29].StartsWith(".") ? Pieces[30].ToInt() : result.HotplateAvgTemp; // default is the same as Average Temperature when Req. temp wasn't previously stored
            result.HotplateMaxTemp = Pieces.Length > 31 && !Pieces[29].StartsWith(".") ? Pieces[31].ToInt() : result.HotplateAvgTemp; // default is the same as Average Temperature when Req. temp wasn't previously stored
            result.DnI = Dns.Count > 0 ? Dns[0].ToDouble() : 0;
            result.DnII = Dns.Count > 1 ? Dns[1].ToDouble() : (double?)null;
            result.Dn = (result.DnII == null ? $"{result.DnI}" : $"{result.DnI}/{result.DnII}");
            result.EnI = Pieces[11].ToDouble();
            result.EnII = null; //cannot be easily parsed when the second DN is fetched manually, we will just skip it
            result.En = (result.EnII == null ? $"{result.EnI:F1}" : $"{result.EnI:F1}/{result.EnII:F1}");
            result.SdrI = StandardDimensionalRatio.Calculate((double)result.DnI, (double)result.EnI);
            result.SDR = $"{result.SdrI:F1}";
            result.Pmin = Pieces[12].ToDouble();
            result.Pf = Pieces[13].ToDouble();
            result.PI = Pieces[14].ToDouble();
            result.PII = Pieces[15].ToDouble();

            result.PIII = Pieces[22].ToDouble();
            // PS1 and PIII both come from field 22.
            result.PS1 = Pieces[22].ToDouble(); //in fact these are PS2, but PS2 is not measured, so that it can be multiplied by 0.75 as Pt, if needed
            result.PS2 = Pieces.Length > 36 ? Pieces[36].ToDouble() : 0;
            // T1 to T4 are read as seconds, T5 and T6 as minutes.
            result.T1 = new TimeSpan(0, 0, Pieces[16].ToInt());
            result.T2 = new TimeSpan(0, 0, Pieces[17].ToInt());
            result.T3 = new TimeSpan(0, 0, Pieces[18].ToInt());
            result.T4 = new TimeSpan(0, 0, Pieces[19].ToInt());
            result.T5 = new TimeSpan(0, Pieces[20].ToInt(), 0);
            result.T6 = Pieces.Length > 35 ? new TimeSpan(0, Pieces[35].ToInt(), 0) : new TimeSpan(0, 0, 0);
            result.WeldBeadWidth = Pieces[21].ToDouble();
            // Field 25 packs two values. A value of 10 or more marks invalid calibration, and the
            // remainder is the error code. Example: 17 gives error 7 with calibration invalid,
            // while 7 gives error 7 with calibration valid.
            result.ErrorCode = (Pieces[25].ToInt() >= 10) ? Pieces[25].ToInt() - 10 : Pieces[25].ToInt();
            result.P2 = Pieces[23].ToDouble();
            result.Material = Pieces[24];
            result.Norm = Pieces.Length > 37 ? Pieces[37] : "";
            result.CalibrationValidity = (Pieces[25].ToInt() < 10);

            // Only error code 7 counts as no error.
            result._HasError = (result.ErrorCode != 7);

            result.OutdoorConditions = new OutdoorConditions();
            // Records with 27 or fewer fields carry no weather data.
            result.OutdoorConditions.Unsupported = (Pieces.Length <= 27); //no data
            result.OutdoorConditions.Slonce = ((ponderation & 1) == 1) ? true : false;
            result.OutdoorConditions.SniegDeszcz = ((ponderation & 2) == 2) ? true : false;
            result.OutdoorConditions.Wiatr = ((ponderation & 4) == 4) ? true : false;
            result.OutdoorConditions.Parasol = ((wCode & 1) == 1) ? true : false;
            result.OutdoorConditions.Namiot = ((wCode & 2) == 2) ? true : false;
            result.OutdoorConditions.Ogrzewanie = ((wCode & 4) == 4) ? true : false;
            result.Angle = (Pieces.Length > 28) ? Pieces[28].ToDouble() : 0;

            // Coordinates in fields 33 and 34 are used only when field 32 is exactly "1".
            result.Location = (Pieces.Length > 34 && Pieces[32] == "1") ? new Location(Pieces[33], Pieces[34]) : new Location();
            // Details are flagged from the location alone.
            result._HasDetails = result.Location.HasValue;

            return result;
        }
    }
}
