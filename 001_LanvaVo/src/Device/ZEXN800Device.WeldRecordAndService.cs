/*
 * Defines the record types that ZEXN800Device reads and writes in the BinarySerializer tag format,
 * along with the device commands for calibration, service mode, Bluetooth naming and firmware
 * transfer. Each record type pairs a static Deserialize, which looks fields up by numeric ID in a
 * SerializableStruct, with a Serialize that writes the same IDs between WriteBeginStruct and
 * WriteEndData. Both sides must therefore keep the ID numbers and value widths in step. Device
 * commands go through Connection.SendData as a command code plus a lambda that writes the payload
 * to Connection.Stream. SaveToStream nests the settings, owner, template and every WeldList item
 * under one root struct.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using Microsoft.Win32;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;

namespace LanvaVo.Device
{
    public partial class ZEXN800Device : DeviceBase, ITextDevice, IProgressAction
    {
        /// <summary>
        /// Holds the set parameters of one record under IDs 1–15, with ID 8 unused on both read and
        /// write; Deserialize and Serialize must agree on each ID and its width.
        /// </summary>
        public struct ParametryZgrzewania
        {
            public RodzajKsztaltki Ksztaltka { get; set; }

            public string ProducentKod { get; set; }

            /// <summary>
            /// Stored on the wire as whole seconds in a UInt16, so 90.7 s is written as 90 and
            /// values above 65535 s do not fit.
            /// </summary>
            public TimeSpan CzasGrzania { get; set; }

            /// <summary>
            /// Unlike every other time in this file, this one travels in whole minutes: 20 minutes
            /// is written as 20 and read back with FromMinutes, while a 90-second value is written
            /// as 1.
            /// </summary>
            public TimeSpan CzasStudzenia { get; set; }

            public UInt16 SrednicaI { get; set; }

            public UInt16 SrednicaII { get; set; }

            public double Napiecie { get; set; }

            public string MaterialNazwa { get; set; }

            public byte KorektaPlus { get; set; }

            public byte KorektaMinus { get; set; }

            public TypWprowadzania Wprowadzanie { get; set; }

            public string Norma { get; set; }

            public UInt16 CzasGrzaniaBase { get; set; }

            public bool UzytoCentrator { get; set; }

            /// <summary>
            /// A null ser yields a default struct with zero times and null strings instead of
            /// throwing, so a record with no parameter block still loads.
            /// </summary>
            public static ParametryZgrzewania Deserialize(SerializableStruct ser)
            {
                var p = new ParametryZgrzewania();
                if (ser == null) return p;
                // The byte is cast to the enum without a range check, so an unknown code becomes
                // an unnamed RodzajKsztaltki value.
                p.Ksztaltka = (RodzajKsztaltki)ser.GetData<byte>(1);
                p.ProducentKod = ser.GetData<string>(2);
                p.CzasGrzania = TimeSpan.FromSeconds(ser.GetData<UInt16>(3));
                p.CzasStudzenia = TimeSpan.FromMinutes(ser.GetData<UInt16>(4));
                p.SrednicaI = ser.GetData<UInt16>(5);
                p.SrednicaII = ser.GetData<UInt16>(6);
                p.Napiecie = ser.GetData<double>(7);
                p.MaterialNazwa = ser.GetData<string>(9);
                p.KorektaPlus = ser.GetData<byte>(10);
                p.KorektaMinus = ser.GetData<byte>(11);
                p.Wprowadzanie = (TypWprowadzania)ser.GetData<byte>(12);
                p.Norma = ser.GetData<string>(13);
                p.CzasGrzaniaBase = ser.GetData<UInt16>(14);
                p.UzytoCentrator = ser.GetData<bool>(15);

                return p;
            }


            /// <summary>
            /// Writes the fields in ascending ID order inside a struct tagged with id;
            /// Zgrzew.Serialize passes 10.
            /// </summary>
            public void Serialize(BinarySerializer ser, byte id = 0)
            {
                ser.WriteBeginStruct(id);
                ser.WriteDataU8(1, (byte)Ksztaltka);
                ser.WriteDataStringACSII(2, ProducentKod);
                ser.WriteDataU16(3, (UInt16)CzasGrzania.TotalSeconds);
                ser.WriteDataU16(4, (UInt16)CzasStudzenia.TotalMinutes);
                ser.WriteData(5, SrednicaI);
                ser.WriteData(6, SrednicaII);
                ser.WriteDataDoublePC(7, Napiecie);
                ser.WriteDataStringACSII(9, MaterialNazwa);
                ser.WriteData(10, KorektaPlus);
                ser.WriteData(11, KorektaMinus);
                ser.WriteData(12, (byte)Wprowadzanie);
                ser.WriteDataStringACSII(13, Norma);
                ser.WriteData(14, CzasGrzaniaBase);
                ser.WriteData(15, UzytoCentrator);

                ser.WriteEndData();
            }
        }

        /// <summary>
        /// Holds the measured values of one record under IDs 1–10; unlike ParametryZgrzewania, both
        /// times here are in seconds.
        /// </summary>
        public struct ParametryZgrzewaniaWyk
        {
            public double TempZewnetrzna { get; set; }

            public double TempWewnetrzna { get; set; }

            public double TempTransformatora { get; set; }

            public UInt16 NapiecieSieci { get; set; }

            public UInt16 CzestotliwoscSieci { get; set; }

            public double PradZgrzewania { get; set; }

            public double NapiecieZgrzewania { get; set; }

            public TimeSpan CzasGrzania { get; set; }

            public TimeSpan CzasStudzenia { get; set; }

            public bool WizualnaOcenaZgrzewu { get; set; }

            /// <summary>
            /// As in ParametryZgrzewania, a null ser gives a default struct.
            /// </summary>
            public static ParametryZgrzewaniaWyk Deserialize(SerializableStruct ser)
            {
                var p = new ParametryZgrzewaniaWyk();
                if (ser == null) { return p; }

                p.TempZewnetrzna = ser.GetData<double>(1);
                p.TempWewnetrzna = ser.GetData<double>(2);
                p.TempTransformatora = ser.GetData<double>(3);
                p.NapiecieSieci = ser.GetData<UInt16>(4);
                p.CzestotliwoscSieci = ser.GetData<UInt16>(5);
                p.PradZgrzewania = ser.GetData<double>(6);
                p.NapiecieZgrzewania = ser.GetData<double>(7);
                p.CzasGrzania = TimeSpan.FromSeconds(ser.GetData<UInt16>(8));
                p.CzasStudzenia = TimeSpan.FromSeconds(ser.GetData<UInt16>(9));

                // ID 10 is optional on read, so data without it leaves WizualnaOcenaZgrzewu false,
                // while Serialize always writes it.
                if (ser.ExistsID(10))
                    p.WizualnaOcenaZgrzewu = ser.GetData<bool>(10);

                return p;
            }

            public void Serialize(BinarySerializer ser, byte id = 0)
            {
                ser.WriteBeginStruct(id);
                ser.WriteDataDoublePC(1, TempZewnetrzna);
                ser.WriteDataDoublePC(2, TempWewnetrzna);
                ser.WriteDataDoublePC(3, TempTransformatora);
                ser.WriteData(4, NapiecieSieci);
                ser.WriteData(5, CzestotliwoscSieci);
                ser.WriteDataDoublePC(6, PradZgrzewania);
                ser.WriteDataDoublePC(7, NapiecieZgrzewania);
                ser.WriteData(8, (UInt16)CzasGrzania.TotalSeconds);
                // Cooling time goes out in seconds here, so the UInt16 limit is about 18 hours,
                // whereas the set parameters store it in minutes.
                ser.WriteData(9, (UInt16)CzasStudzenia.TotalSeconds);
                ser.WriteData(10, WizualnaOcenaZgrzewu);

                ser.WriteEndData();
            }
        }

        /// <summary>
        /// Represents a result as a main status plus an auxiliary code; the descriptions come from
        /// one static table that every instance shares.
        /// </summary>
        public class OcenaZgrzewu
        {
            public StatusGlowny Status { get; set; }

            public StatusPomocniczy Info { get; set; }

            /// <summary>
            /// The table starts empty, and Opis returns null until entries are added to it. Because
            /// it is static and settable, every OcenaZgrzewu reads the same table.
            /// </summary>
            public static Dictionary<StatusGlowny, string> OcenyNazwy { get; set; }

            static OcenaZgrzewu()
            {
                OcenyNazwy = new Dictionary<StatusGlowny, string>();
            }

            /// <summary>
            /// IsOK and HasError are exact opposites and look only at Status, so a non-OK Info on
            /// its own does not count as an error.
            /// </summary>
            public bool IsOK { get { return Status == StatusGlowny.OK; } }

            public bool HasError { get { return Status != StatusGlowny.OK; } }

            public int NumerBledu
            {
                get
                {
                    var glowny = Status;
                    var pomocniczy = (int)Info;
                    // Combines both codes as Status*10+Info; for example, a Status of 3 with Info
                    // 2 gives 32.
                    return (int)glowny * 10 + pomocniczy;
                }
            }


            public string Opis
            {
                get
                {
                    // The lookup uses only Status; Info plays no part in the text.
                    if (OcenyNazwy.ContainsKey(Status))
                    {
                        return OcenyNazwy[Status];
                    }

                    return null;
                }
            }

            public override string ToString()
            {

                string s = string.Empty;
                // An OK status prints as "+" and any other status as its numeric value. Info is
                // appended as "|" plus its number only when it is not OK, so Status 4 with a
                // non-OK Info of 1 gives "4|1", and OK with OK gives "+".
                s += Status == StatusGlowny.OK ? "+" : ((int)Status).ToString();
                s += Info == StatusPomocniczy.OK ? "" : "|" + ((int)Info).ToString();

                return s;
            }
        }

        /// <summary>
        /// Represents one stored record with change notification. Each setter compares the new
        /// value with the old one and raises PropertyChanged with the property name only when they
        /// differ, so assigning the same value again is silent.
        /// </summary>
        public class Zgrzew : System.ComponentModel.INotifyPropertyChanged
        {
            private ParametryZgrzewania _parametry;
            public ParametryZgrzewania Parametry
            {
                get
                {
                    return this._parametry;
                }
                set
                {
                    // For this struct, object.Equals boxes both values and compares them field by
                    // field, so a copy with identical fields raises no event.
                    if ((object.Equals(this._parametry, value) != true))
                    {
                        this._parametry = value;
                        this.OnPropertyChanged("Parametry");
                    }
                }
            }

            private ParametryZgrzewaniaWyk _parametryWyk;
            public ParametryZgrzewaniaWyk ParametryWyk
            {
                get
                {
                    return this._parametryWyk;
                }
                set
                {
                    if ((object.Equals(this._parametryWyk, value) != true))
                    {
                        this._parametryWyk = value;
                        this.OnPropertyChanged("ParametryWyk");
                    }
                }
            }

            private WelderOperator _operator;
            public WelderOperator Operator
            {
                get
                {
                    return this._operator;
                }
                set
                {
                    if ((object.Equals(this._operator, value) != true))
                    {
                        this._operator = value;
                        this.OnPropertyChanged("Operator");
                    }
                }
            }

            private ConstructionSite _budowa;
            public ConstructionSite Budowa
            {
                get
                {
                    return this._budowa;
                }
                set
                {
                    if ((object.Equals(this._budowa, value) != true))
                    {
                        this._budowa = value;
                        this.OnPropertyChanged("Budowa");
                    }
                }
            }

            private System.DateTime _dataWykonania;
            public System.DateTime DataWykonania
            {
                get
                {
                    return this._dataWykonania;
                }
                set
                {
                    if ((System.DateTime.Equals(this._dataWykonania, value) != true))
                    {
                        this._dataWykonania = value;
                        this.OnPropertyChanged("DataWykonania");
                    }
                }
            }

            private OcenaZgrzewu _ocena;
            /// <summary>
            /// Ocena zgrzewu
            /// </summary>
            public OcenaZgrzewu Ocena
            {
                get
                {
                    return this._ocena;
                }
                set
                {
                    if ((object.Equals(this._ocena, value) != true))
                    {
                        this._ocena = value;
                        this.OnPropertyChanged("Ocena");
                    }
                }
            }

            private bool _kalibracja;
            public bool Kalibracja
            {
                get
                {
                    return this._kalibracja;
                }
                set
                {
                    if ((this._kalibracja == value) == false)
                    {
                        this._kalibracja = value;
                        this.OnPropertyChanged("Kalibracja");
                    }
                }
            }

            private int _numer;

            /// <summary>
            /// Numer zgrzewu w pamięci urządzenia od 1
            /// </summary>
            public int Numer
            {
                get
                {
                    return this._numer;
                }
                set
                {
                    if ((this._numer == value) == false)
                    {
                        this._numer = value;
                        this.OnPropertyChanged("Numer");
                    }
                }
            }

            private int _numerGlobalny;

            /// <summary>
            /// Numer zgrzewu globalny.
            /// </summary>
            public int NumerGlobalny
            {
                get
                {
                    return this._numerGlobalny;
                }
                set
                {
                    if ((this._numerGlobalny == value) == false)
                    {
                        this._numerGlobalny = value;
                        this.OnPropertyChanged("NumerGlobalny");
                    }
                }
            }

            private TraceabilityCodes _kodyTraceability;
            public TraceabilityCodes KodyTraceability
            {
                get
                {
                    return this._kodyTraceability;
                }
                set
                {
                    if ((object.Equals(this._kodyTraceability, value) != true))
                    {
                        this._kodyTraceability = value;
                        this.OnPropertyChanged("KodyTraceability");
                    }
                }
            }

            private string _infoTekst;
            public string InfoTekst
            {
                get
                {
                    return this._infoTekst;
                }
                set
                {
                    // The comparison is ordinal, so strings that differ only in case count as a
                    // change.
                    if ((string.Equals(this._infoTekst, value, System.StringComparison.Ordinal) != true))
                    {
                        this._infoTekst = value;
                        this.OnPropertyChanged("InfoTekst");
                    }
                }
            }

            private SupplyType _zasilanie;

            /// <summary>
            /// Metoda nastawy energii.
            /// </summary>
            public SupplyType Zasilanie
            {
                get
                {
                    return this._zasilanie;
                }
                set
                {
                    if ((this._zasilanie == value) == false)
                    {
                        this._zasilanie = value;
                        this.OnPropertyChanged("Zasilanie");
                    }
                }
            }

            /// <summary>
            /// Neither Serialize nor Deserialize touches this link, so a loaded record has it null
            /// until a caller sets it.
            /// </summary>
            private ZEXN800Device _device;
            public ZEXN800Device Device
            {
                get
                {
                    return this._device;
                }
                set
                {
                    if ((object.Equals(this._device, value) != true))
                    {
                        this._device = value;
                        this.OnPropertyChanged("Device");
                    }
                }
            }

            private Location _lokalizacja;
            /// <summary>
            /// Lokalizacja zgrzewania
            /// </summary>
            public Location Lokalizacja
            {
                get
                {
                    return this._lokalizacja;
                }
                set
                {
                    if ((object.Equals(this._lokalizacja, value) != true))
                    {
                        this._lokalizacja = value;
                        this.OnPropertyChanged("Lokalizacja");
                    }
                }
            }

            /// <summary>
            /// Reads IDs 1, 2 and 4–13 unconditionally and reads 15 and 17 only when present; IDs
            /// 3, 14 and 16 are never read. Operator and Budowa each take their code from ID 1 and
            /// their name from ID 2 of a nested struct.
            /// </summary>
            public static Zgrzew Deserialize(SerializableStruct s)
            {
                var zgrz = new Zgrzew();

                zgrz.Numer = s.GetData<UInt16>(1);
                zgrz.NumerGlobalny = s.GetData<UInt16>(2);
                zgrz.DataWykonania = s.GetData<SerializableStruct>(4).Cast<DateTime>();
                zgrz.Kalibracja = s.GetData<bool>(5);
                // Status and Info come from two separate bytes, and each is cast to its enum
                // without a range check.
                zgrz.Ocena = new OcenaZgrzewu() { Status = (StatusGlowny)s.GetData<byte>(6), Info = (StatusPomocniczy)s.GetData<byte>(7) };

                zgrz.Operator = new WelderOperator() { Code = s.GetData<SerializableStruct>(8).GetData<string>(1), Name = s.GetData<SerializableStruct>(8).GetData<string>(2) };
                zgrz.Budowa = new ConstructionSite() { Code = s.GetData<SerializableStruct>(9).GetData<string>(1), Name = s.GetData<SerializableStruct>(9).GetData<string>(2) };

                // The nested parameter blocks go through their own Deserialize methods, which
                // return defaults when handed null.
                zgrz.Parametry = ParametryZgrzewania.Deserialize(s.GetData<SerializableStruct>(10));
                zgrz.ParametryWyk = ParametryZgrzewaniaWyk.Deserialize(s.GetData<SerializableStruct>(11));

                zgrz.KodyTraceability = new TraceabilityCodes();
                zgrz.KodyTraceability.Deserialize(s.GetData<SerializableStruct>(12));
                zgrz.InfoTekst = s.GetData<string>(13);
                // Lokalizacja is always created, even without ID 17, so Serialize can call
                // Lokalizacja.Serialize on any loaded record.
                zgrz.Lokalizacja = new Location();
                if (s.ExistsID(17))
                    zgrz.Lokalizacja.Deserialize(s.GetData<SerializableStruct>(17));

                // Without ID 15, Zasilanie keeps its default enum value.
                if (s.ExistsID(15))
                    zgrz.Zasilanie = (SupplyType)s.GetData<byte>(15);

                return zgrz;
            }

            /// <summary>
            /// Ocena and the other nested objects must be set before this runs, as Deserialize
            /// guarantees, because Ocena's members are read directly. ID 17 is written before ID
            /// 15; Deserialize asks for each ID by number, so the order does not matter there.
            /// </summary>
            public void Serialize(BinarySerializer ser, byte id = 0)
            {
                ser.WriteBeginStruct(id);
                // Numer and NumerGlobalny are narrowed to UInt16, so in the default unchecked
                // context a value of 65536 wraps to 0.
                ser.WriteDataU16(1, (UInt16)Numer);
                ser.WriteDataU16(2, (UInt16)NumerGlobalny);
                // DataWykonania is written at ID 4 through a Serialize extension on DateTime, and
                // Deserialize reads it back with Cast<DateTime>.
                DataWykonania.Serialize(ser, 4);
                ser.WriteDataBool(5, Kalibracja);
                ser.WriteDataU8(6, (byte)Ocena.Status);
                ser.WriteDataU8(7, (byte)Ocena.Info);

                Operator.Serialize(ser, 8, 50);
                Budowa.Serialize(ser, 9, 50);

                Parametry.Serialize(ser, 10);
                ParametryWyk.Serialize(ser, 11);

                KodyTraceability.Serialize(ser, 12);

                // InfoTekst is written as Unicode, while the strings inside ParametryZgrzewania
                // are written as ASCII.
                ser.WriteDataStringUNICODE(13, InfoTekst);
                Lokalizacja.Serialize(ser, 17);
                ser.WriteDataU8(15, (byte)Zasilanie);
                ser.WriteEndData();
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged(string propName)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
                }
            }
        }

        /// <summary>
        /// Enters calibration by marking CalibrationMode active, notifying listeners and calling
        /// PrzelaczOkno(123). It then sends two command-202 frames 200 ms apart and finally
        /// refreshes the readings. The method runs synchronously and blocks the caller for at least
        /// 600 ms.
        /// </summary>
        public void StartKalibracja()
        {
            CalibrationMode.Activated = true;
            NotifyPropertyChanged("CalibrationMode");

            PrzelaczOkno(123);

            Thread.Sleep(200);
            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                ser.WriteBeginStruct(0);
                // Sub-command byte 2 carries the requested voltage at ID 2, scaled by ten and
                // truncated, so a RequestedVoltage of 39.56 is sent as 395.
                ser.WriteDataU8(1, 2);

                ser.WriteDataU16(2, (UInt16)(WeldingPower.RequestedVoltage * 10.0));

                ser.WriteEndData();
            }, 202);
            Thread.Sleep(200);
            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                ser.WriteBeginStruct(0);
                // Sub-command byte 1 follows the voltage frame and carries no other payload.
                ser.WriteDataU8(1, 1);

                ser.WriteEndData();
            }, 202);

            Thread.Sleep(200);
            // Reads back the current parameters so that WeldingPower reflects the device after
            // both frames.
            PobierzAktualneParametry();
        }

        /// <summary>
        /// Leaves calibration by sending sub-command 0 and then polling until WeldingPower.Power
        /// drops to 10 or below or the retries run out. Afterwards it calls PrzelaczOkno(0) and
        /// clears CalibrationMode.
        /// </summary>
        public void StopKalibracja()
        {
            // A second call while a stop is in progress returns at once, and so does a call when
            // calibration is not active.
            if (_stopCalibrationPending)
                return;

            if (CalibrationMode.Activated == false)
                return;

            _stopCalibrationPending = true;

            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                ser.WriteBeginStruct(0);
                ser.WriteDataU8(1, 0);
                ser.WriteEndData();
            }, 202);

            // The post-decrement allows at most 60 polls, each followed by a 250 ms wait, so the
            // loop gives up after about 15 seconds plus polling time. A null Power counts as 0 and
            // ends the loop immediately.
            int retryCount = 60;

            while ((WeldingPower.Power ?? 0.0) > 10.0 && (retryCount--) > 0)
            {
                PobierzAktualneParametry();
                Thread.Sleep(250);
            }

            // Once the retries are exhausted, the window switch and the reset of CalibrationMode
            // still happen, even if the power never fell.
            PrzelaczOkno(0);
            _stopCalibrationPending = false;

            CalibrationMode.Activated = false;
            NotifyPropertyChanged("CalibrationMode");
        }

        /// <summary>
        /// Sends the same voltage frame as StartKalibracja (sub-command 2, value scaled by ten)
        /// without changing CalibrationMode or calling PrzelaczOkno.
        /// </summary>
        public void UstawNapiecieKalibracji()
        {
            Connection.SendData(() =>
           {
               var ser = new BinarySerializer(Connection.Stream);
               ser.WriteBeginStruct(0);
               ser.WriteDataU8(1, 2);

               ser.WriteDataU16(2, (UInt16)(WeldingPower.RequestedVoltage * 10.0));

               ser.WriteEndData();
           }, 202);
        }

        /// <summary>
        /// Sub-command 3 sends five corrections at IDs 2–6. The two welding corrections and the
        /// input-voltage correction go as signed bytes and the two temperature corrections as
        /// unsigned bytes, so each must fit -128..127 or 0..255 respectively.
        /// </summary>
        public void UstawKorektyKalibracji()
        {
            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                ser.WriteBeginStruct(0);
                ser.WriteDataU8(1, 3);

                ser.WriteDataS8(2, (sbyte)WeldingPower.VoltageCorrection);
                ser.WriteDataS8(3, (sbyte)WeldingPower.CurrentCorrection);
                ser.WriteDataS8(4, (sbyte)InputPower.VoltageCorrection);
                ser.WriteDataU8(5, (byte)Temperatures.OutsideCorrection);
                ser.WriteDataU8(6, (byte)Temperatures.TransformerCorrection);

                ser.WriteEndData();
            }, 202);
        }

        /// <summary>
        /// Command 209 carries the name as an ASCII string at ID 1.
        /// </summary>
        public void ProgramujBluetooth(string nazwa)
        {
            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                ser.WriteBeginStruct(0);
                ser.WriteDataStringACSII(1, nazwa);
                ser.WriteEndData();
            }, 209);
        }

        /// <summary>
        /// Command 210 has an empty payload, and the 200 ms pause comes before it is sent.
        /// </summary>
        public void UruchomTrybSerwisowy()
        {
            Thread.Sleep(200);
            Connection.SendData(() =>
            {
            }, 210);
        }

        /// <summary>
        /// Sends FlashFile to the device page by page and reports progress through ProgressAction,
        /// ending with 100 when the transfer body completes and -1 otherwise.
        /// </summary>
        public void FirmwareUpgrade()
        {
            // Reopens the serial port before command 1, whose body just reads one byte from the
            // port; a 200 ms pause follows before the transfer command.
            Connection.Usart.Close();
            Connection.Usart.Open();
            Connection.SendData(() => Connection.Usart.ReadByte(), 1);
            Thread.Sleep(200);
            bool success = false;

            Connection.SendData(() =>
           {
               var data = FlashFile.Data.ToArray();

               // The device states how many pages it wants, and the host echoes back the smaller
               // of that and FlashFile.PagesCount. That agreed count then bounds the loop.
               int pagesCount = Connection.Stream.ReadUint16();
               pagesCount = Math.Min(pagesCount, FlashFile.PagesCount);
               Connection.Stream.WriteUint16((UInt16)pagesCount);

               // The device drives the loop: it sends a page index and the host answers with that
               // page. Any index at or past the agreed count ends the transfer.
               while (true)
               {
                   int pageIndex = Connection.Stream.ReadUint16();

                   // Progress fires about every 1% of pages. With 512 pages the step is 5, and
                   // page 250 reports 100*250/512 = 48. Max(1, …) keeps the step at 1 for fewer
                   // than 100 pages, and the pagesCount check avoids dividing by zero.
                   if (pagesCount > 0 && pageIndex % Math.Max(1, pagesCount / 100) == 0)
                   {
                       ProgressAction?.Invoke(100 * pageIndex / pagesCount);
                   }

                   if (pageIndex >= pagesCount)
                   {
                       break;
                   }

                   // Each page is the PageSize-byte slice of data starting at pageIndex*PageSize,
                   // so data must hold at least pagesCount*PageSize bytes.
                   Connection.Stream.Write(data, pageIndex * FlashFile.PageSize, FlashFile.PageSize);
               }

               // success is set only when the body reaches its end; if the body stops early, -1 is
               // reported below.
               success = true;

           }, 3);

            ProgressAction?.Invoke(success ? 100 : -1);
        }

        /// <summary>
        /// Writes the owner's three text fields at IDs 1–3 as Unicode, replacing null or empty
        /// values with a single space. A 100 ms pause follows each field, including during
        /// SaveToStream, so every call takes at least 300 ms.
        /// </summary>
        public void WlascicielSerialize(BinarySerializer ser, byte id = 0)
        {
            ser.WriteBeginStruct(id);
            ser.WriteDataStringUNICODE(1, string.IsNullOrEmpty(WelderOwner.Name1) ? " " : WelderOwner.Name1);
            Thread.Sleep(100);
            ser.WriteDataStringUNICODE(2, string.IsNullOrEmpty(WelderOwner.Name2) ? " " : WelderOwner.Name2);
            Thread.Sleep(100);
            ser.WriteDataStringUNICODE(3, string.IsNullOrEmpty(WelderOwner.Address1) ? " " : WelderOwner.Address1);
            Thread.Sleep(100);
            ser.WriteEndData();
        }

        /// <summary>
        /// Reads IDs 1–3 back without substitution, so a field saved from an empty value comes back
        /// as a single space.
        /// </summary>
        public void WlascicielDeserialize(SerializableStruct data)
        {
            WelderOwner.Name1 = data.GetData<string>(1);
            WelderOwner.Name2 = data.GetData<string>(2);
            WelderOwner.Address1 = data.GetData<string>(3);
        }



        /// <summary>
        /// FileMode.Create replaces any existing file, and the using block closes the file whether
        /// SaveToStream returns or throws.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            using (var s = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                SaveToStream(s);
        }

        /// <summary>
        /// Writes a root struct with ID 1 containing the settings at ID 1, the owner at ID 2 and
        /// the template at ID 3, followed by the record list.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            var ser = new BinarySerializer(stream);
            ser.WriteBeginStruct(1);

            //Settings
            SettingsGlobalSerialize(ser, 1);

            //Owner
            WlascicielSerialize(ser, 2);

            //Weld template
            ZestawSerialize(ser, 3);

            // The inner struct with ID 4 holds every WeldList item, each written under the same ID
            // 1. _Weld is reached through dynamic, so it is bound at run time and an item lacking
            // it fails only while saving.
            ser.WriteBeginStruct(4);
            //Weld list
            foreach (var i in WeldList)
                ((dynamic)i)._Weld.Serialize(ser, 1);

            // Closes the list struct; the next WriteEndData closes the root, and each must stay
            // paired with its WriteBeginStruct.
            ser.WriteEndData();

            ser.WriteEndData();
        }

        /// <summary>
        /// Does nothing when disconnected, leaving Initialized as it was. Otherwise it loads the
        /// basic settings, starts service mode when _accessControl reports service access, and then
        /// sets Initialized.
        /// </summary>
        public override void Initialize()
        {
            if (Connection.Connected)
            {
                PobierzUstawieniaPodstawowe();
                if (_accessControl.IsService)
                {
                    UruchomTrybSerwisowy();
                }

                Initialized = true;
            }
        }
    }
}
