/*
 * Converts a weld record between the device's tagged binary structure and a change-notifying
 * object, then copies that object's values onto a report row. Zgrzew.Deserialize reads each field
 * from a SerializableStruct by numeric ID, and Serialize writes the fields back to a
 * BinarySerializer under the same IDs. The matching IDs let a record survive a round trip.
 * Zexn4000WeldParser.Parse deserializes a record and fills a caller-supplied dynamic result
 * through the IZexn4000Weld interface. It rounds and formats the values on the way and resolves
 * the fitting manufacturer's name from the traceability database found through the service
 * locator.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using LanvaVo.Device.Parameters;
using LanvaVo.Device.ZEXNv4;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;

namespace LanvaVo.Device
{
    public partial class ZEXN4000Device : DeviceBase
    {
        #region Data

        public partial class Zgrzew : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Each setter here returns early when the new value equals the stored one, so
            /// PropertyChanged fires only on real changes. This one compares through
            /// EqualityComparer default, which uses the type's Equals override when there is one.
            /// </summary>
            public ParametryZgrzewaniaWyk ParametryWyk
            {
                get => parametryWyk;
                set
                {
                    if (EqualityComparer<ParametryZgrzewaniaWyk>.Default.Equals(parametryWyk, value)) return;
                    parametryWyk = value;
                    OnPropertyChanged(@"ParametryWyk");
                }
            }

            public WelderOperator Operator
            {
                get => welderOperator;
                set
                {
                    if (Equals(welderOperator, value)) return;
                    welderOperator = value;
                    OnPropertyChanged(@"Operator");
                }
            }

            public ConstructionSite Budowa
            {
                get => constructionSite;
                set
                {
                    if (Equals(constructionSite, value)) return;
                    constructionSite = value;
                    OnPropertyChanged(@"Budowa");
                }
            }

            public DateTime DataWykonania
            {
                get => dateTime;
                set
                {
                    // DateTime.Equals compares ticks only, so two values differing just in Kind
                    // count as equal and raise no notification.
                    if (DateTime.Equals(dateTime, value)) return;
                    dateTime = value;
                    OnPropertyChanged(@"DataWykonania");
                }
            }

            public OcenaZgrzewu Ocena
            {
                get => ocena;
                set
                {
                    if (Equals(ocena, value)) return;
                    ocena = value;
                    OnPropertyChanged(@"Ocena");
                }
            }

            public bool Kalibracja
            {
                get => kalibracja;
                set
                {
                    if (kalibracja == value) return;
                    kalibracja = value;
                    OnPropertyChanged(@"Kalibracja");
                }
            }

            public int Numer
            {
                get => numer;
                set
                {
                    if (numer == value) return;
                    numer = value;
                    OnPropertyChanged(@"Numer");
                }
            }

            public int NumerGlobalny
            {
                get => numerGlobalny;
                set
                {
                    if (numerGlobalny == value) return;
                    numerGlobalny = value;
                    OnPropertyChanged(@"NumerGlobalny");
                }
            }

            public OutdoorConditions Srodowisko
            {
                get => outdoorConditions;
                set
                {
                    if (Equals(outdoorConditions, value)) return;
                    outdoorConditions = value;
                    OnPropertyChanged(@"Srodowisko");
                }
            }

            public TraceabilityCodes KodyTraceability
            {
                get => traceabilityCodes;
                set
                {
                    if (Equals(traceabilityCodes, value)) return;
                    traceabilityCodes = value;
                    OnPropertyChanged(@"KodyTraceability");
                }
            }

            public string InfoTekst
            {
                get => infoTekst;
                set
                {
                    // Ordinal comparison is case-sensitive, so changing only letter case still
                    // notifies, and null to null does not.
                    if (string.Equals(infoTekst, value, StringComparison.Ordinal)) return;
                    infoTekst = value;
                    OnPropertyChanged(@"InfoTekst");
                }
            }

            public Location Lokalizacja
            {
                get => location;
                set
                {
                    if (Equals(location, value)) return;
                    location = value;
                    OnPropertyChanged(@"Lokalizacja");
                }
            }

            public SupplyType Zasilanie
            {
                get => supplyType;
                set
                {
                    if (supplyType == value) return;
                    supplyType = value;
                    OnPropertyChanged(@"Zasilanie");
                }
            }

            public ZEXN4000Device Device
            {
                get => device;
                set
                {
                    if (Equals(device, value)) return;
                    device = value;
                    OnPropertyChanged(nameof(Device));
                }
            }

            /// <summary>
            /// Builds a record from the IDs listed below. IDs 6, 7, 15 and 17 are optional; the
            /// other IDs are read without any existence check.
            /// </summary>
            public static Zgrzew Deserialize(SerializableStruct s)
            {
                Zgrzew zgrzew = new Zgrzew();
                zgrzew.Numer = s.GetData<ushort>(1);
                zgrzew.NumerGlobalny = s.GetData<ushort>(2);
                zgrzew.Srodowisko = new OutdoorConditions();
                zgrzew.Srodowisko.Deserialize(s.GetData<SerializableStruct>(3));
                // The date arrives as a nested structure under ID 4 and is turned into a DateTime
                // by Cast.
                zgrzew.DataWykonania = s.GetData<SerializableStruct>(
                    4).Cast<DateTime>();
                zgrzew.Kalibracja = s.GetData<bool>(5);
                // Both status bytes must be present; otherwise Ocena stays null, and Parse then
                // falls back to the Errors list.
                if (s.ExistsID(6)
                    && s.ExistsID(7))
                    zgrzew.Ocena = new OcenaZgrzewu()
                    {
                        Status = ((StatusGlowny)s.GetData<byte>(6)),
                        Info = (StatusPomocniczy)s.GetData<byte>(7)
                    };
                // IDs 8 and 9 are each a nested structure holding the code at sub-ID 1 and the
                // name at sub-ID 2, read here into operator and site.
                zgrzew.Operator = new WelderOperator()
                {
                    Code = s.GetData<SerializableStruct>(8)
                        .GetData<string>(1),
                    Name =
                        s.GetData<SerializableStruct>(8)
                            .GetData<string>(2)
                };
                zgrzew.Budowa = new ConstructionSite()
                {
                    Code = s.GetData<SerializableStruct>(9)
                        .GetData<string>(1),
                    Name =
                        s.GetData<SerializableStruct>(9)
                            .GetData<string>(2)
                };
                zgrzew.Parametry = ParametryZgrzewania.Deserialize(s.GetData<SerializableStruct>(10));
                zgrzew.ParametryWyk = ParametryZgrzewaniaWyk.Deserialize(s.GetData<SerializableStruct>(11));
                zgrzew.KodyTraceability = new TraceabilityCodes();
                zgrzew.KodyTraceability.Deserialize(s.GetData<SerializableStruct>(12));
                zgrzew.InfoTekst = s.GetData<string>(13);
                zgrzew.Lokalizacja = new Location() { };
                zgrzew.Lokalizacja.Deserialize(s.GetData<SerializableStruct>(14));
                // When ID 15 is absent, Zasilanie keeps its default value. Serialize always writes
                // it, so a re-serialized record gains this field.
                if (s.ExistsID(15))
                    zgrzew.Zasilanie = (SupplyType)s.GetData<byte>(15);

                if (s.ExistsID(17))
                {
                    var errors = new List<WeldError>();
                    var data = s.GetData<byte[]>(17);
                    // Each error takes three bytes: the stage is in the first byte and the error
                    // in the third, and the middle byte is skipped. For example, the bytes 2,0,5
                    // give stage 2 with error 5.
                    for (int i = 0; i < data.Length; i += 3)
                    {
                        errors.Add(new WeldError()
                        {
                            Stage = (ProcessStage)data[i],
                            Error = (ProcessError)data[i + 2]
                        });
                    }
                    zgrzew.Errors = errors;
                }

                return zgrzew;
            }

            /// <summary>
            /// Writes one structure under the given id. It uses the same field IDs that Deserialize
            /// reads, so the output can be read back by it.
            /// </summary>
            public void Serialize(BinarySerializer ser, byte id = 0)
            {
                ser.WriteBeginStruct(id);
                ser.WriteDataU16(1, (ushort)Numer);
                ser.WriteDataU16(2, (ushort)NumerGlobalny);
                Srodowisko.Serialize(ser, 3);
                DataWykonania.Serialize(ser, 4);
                ser.WriteDataBool(5, Kalibracja);
                // The status pair is written only for a non-null Ocena, so after a round trip a
                // record without status again gets a null Ocena.
                if (Ocena != null)
                {
                    ser.WriteDataU8(6, (byte)Ocena.Status);
                    ser.WriteDataU8(7, (byte)Ocena.Info);
                }

                Operator.Serialize(ser, 8, 0);
                Budowa.Serialize(ser, 9, 0);
                Parametry.Serialize(ser, 10);
                ParametryWyk.Serialize(ser, 11);
                KodyTraceability.Serialize(ser, 12);
                ser.WriteDataStringUNICODE(13, InfoTekst);
                Lokalizacja.Serialize(ser, 14);

                ser.WriteDataU8(15, (byte)Zasilanie);
                if (Errors != null)
                {
                    // Each error is written as a 16-bit stage followed by one error byte, giving
                    // three bytes per entry, the layout the reading loop above steps through.
                    MemoryStream stream = new MemoryStream();
                    foreach (WeldError weldError in Errors)
                    {
                        stream.WriteUint16((ushort)weldError.Stage);
                        stream.WriteByte((byte)weldError.Error);
                    }

                    ser.WriteDataU8Array(17, stream.ToArray());
                }

                // Closes the structure opened by WriteBeginStruct; every field must be written
                // between these two calls.
                ser.WriteEndData();
            }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Raises PropertyChanged with the given name and does nothing when no handler is
            /// attached.
            /// </summary>
            public void OnPropertyChanged(string propName)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }


        }

        /// <summary>
        /// Fills a caller-owned result object from a serialized weld, so that the report layer
        /// never handles Zgrzew directly.
        /// </summary>
        public class Zexn4000WeldParser
        {
            public static object Parse(SerializableStruct data, IDateTimeParser dateTimeParser, ref dynamic result)
            {
                Zgrzew Weld = Zgrzew.Deserialize(data);
                {
                    // w and result refer to the same object, so values assigned through w can be
                    // read back through result, as the Dn line below does.
                    IZexn4000Weld w = result;
                    w._Weld = Weld;
                    w.Number = Weld.Numer;
                    w.Date = Weld.DataWykonania;
                    w.Operator = Weld.Operator.Name;
                    w.ConstructionSite = Weld.Budowa.Name;
                    w.DnI = Weld.Parametry.SrednicaI;
                    w.DnII = Weld.Parametry.SrednicaII;
                    // Diameters are joined only when the second one is nonzero. For example, DnI
                    // 110 with DnII 90 gives "110/90", while DnI 110 with DnII 0 gives "110".
                    w.Dn = result.DnII != 0 ? $"{result.DnI}/{result.DnII}" : $"{result.DnI}";
                    w.WeldingVoltage = Math.Round( Weld.ParametryWyk.NapiecieZgrzewania,1);
                    w.WeldingCurrent = Math.Round(Weld.ParametryWyk.PradZgrzewania,1);
                    w.WeldingTime = Weld.ParametryWyk
                        .CzasGrzania;
                    // The cooling time is cut down to whole minutes, not rounded, so 12.8 minutes
                    // becomes 12 minutes.
                    w.CoolingTime = TimeSpan.FromMinutes((int)Weld.ParametryWyk.CzasStudzenia.TotalMinutes);
                    w.WeldFitting = Weld.Parametry.Ksztaltka;
                    // Shows the name of the first manufacturer whose Code matches the fitting's
                    // producer code. When no manufacturer matches, it shows the code itself.
                    w.WeldFittingManufacturer =
                        Microsoft.Practices.ServiceLocation.ServiceLocator.Current.
                            GetInstance<ITraceabilityDataBase>().Manufacturers
                            .FirstOrDefault(
                                prod => prod.Code == Weld.Parametry.ProducentKod)
                            ?.Name ?? Weld.Parametry.ProducentKod;
                    w.WeldFittingResistance = Weld.Parametry.OporKsztaltki;
                    w.Material = Weld.Parametry.MaterialNazwa;
                    w.Norm = Weld.Parametry.Norma;
                    w.EnvironmentTemp = Math.Round(Weld.ParametryWyk.TempZewnetrzna,1);
                    w.InputPowerVoltage = Math.Round((double)Weld.ParametryWyk.NapiecieSieci,1);
                    w.InputPowerSource = Weld.Zasilanie.ToString();
                    // The device status pair takes precedence. The Errors list is used only when
                    // there is no status, and if both are missing the error fields are left as
                    // they were.
                    if (Weld.Ocena != null)
                    {
                        w.ErrorCode = (byte)Weld.Ocena.Status;
                        w.ErrorCodeText = Weld.Ocena;
                        w._HasError = Weld.Ocena.HasError;
                    }
                    else if (Weld.Errors != null)
                    {
                        // ErrorCodes supplies the last error as the code, and a code of zero means
                        // the weld is not marked as failed.
                        var error = new ErrorCodes(Weld.Errors);
                        w.ErrorCode = error.GetLastError();
                        w.ErrorCodeText = error;
                        w._HasError = w.ErrorCode != 0;
                    }

                    w.CalibrationValidity = Weld.Kalibracja;
                    w.AlignerUsed = Weld.Parametry.UzytoCentrator;
                    // A missing scraping flag is reported as false.
                    w.PipeScraped = Weld.Parametry.OczyszczonoRury ?? false;
                    // Any input mode other than manual is shown as "A".
                    w.SetupMethod =
                        Weld.Parametry.Wprowadzanie == TypWprowadzania.Manualnie
                            ? "M"
                            : "A";
                    w.TraceabilityCodes = Weld.KodyTraceability;
                    w.OutdoorConditions = Weld.Srodowisko;
                    w.Location = Weld.Lokalizacja;
                    w.OutputEnergy = Weld.ParametryWyk.Energy;
                    w.WeldDescription = Weld.InfoTekst;
                    // The weld is flagged as having details when it has a location, traceability
                    // codes or a non-empty description.
                    w._HasDetails = Weld.Lokalizacja.HasValue ||
                                    Weld.KodyTraceability.HasValue ||
                                    !string.IsNullOrEmpty(w.WeldDescription);
                }
                // Returns the same object that came in through result, now filled.
                return result;
            }
        }

        #endregion
    }
}
