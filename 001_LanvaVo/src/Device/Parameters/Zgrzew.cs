using LanvaVo.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace LanvaVo.Device.Parameters
{
    /// <summary>
    /// One weld record as read from or written to the device, with change notification so the
    /// screens can bind to each field.
    /// </summary>
    public class Zgrzew : INotifyPropertyChanged
    {

        #region Private fields

        private ParametryZgrzewania parametry;
        private ParametryZgrzewaniaWyk parametryWyk;
        private WelderOperator welderOperator;
        private ConstructionSite budowa;
        private DateTime dataWykonania;
        private int tempOtoczenia;
        private int tempPlyty;
        private string materialNazwa;
        private string norma;
        private OcenaZgrzewu ocena;
        private bool kalibracja;
        private int numer;
        private int numerGlobalny;
        private OutdoorConditions srodowisko;
        private List<string> traceability;
        private TypProcesu typElementu;
        private List<RegisterPresuresTime> registeredPresures;
        private List<OcenaZgrzewu> bledy;
        private string nazwaZestawu;
        private Location lokalizacja;


        #endregion

        #region Public properties
        public ParametryZgrzewania Parametry
        {
            get
            {
                return parametry;
            }

            set
            {
                if (EqualityComparer<ParametryZgrzewania>.Default.Equals(parametry, value)) return;
                parametry = value;
                OnPropertyChanged("Parametry");
            }
        }
        public ParametryZgrzewaniaWyk ParametryWyk
        {
            get
            {
                return parametryWyk;
            }

            set
            {
                if (EqualityComparer<ParametryZgrzewaniaWyk>.Default.Equals(parametryWyk, value)) return;
                parametryWyk = value;
                OnPropertyChanged("ParametryWyk");
            }
        }
        public WelderOperator Operator
        {
            get
            {
                return welderOperator;
            }

            set
            {
                if (Equals(welderOperator, value)) return;
                welderOperator = value;
                OnPropertyChanged("Operator");
            }
        }
        public ConstructionSite Budowa
        {
            get
            {
                return budowa;
            }

            set
            {
                if (Equals(budowa, value)) return;
                budowa = value;
                OnPropertyChanged("Budowa");
            }
        }
        public DateTime DataWykonania
        {
            get
            {
                return dataWykonania;
            }

            set
            {
                if (DateTime.Equals(dataWykonania, value)) return;
                dataWykonania = value;
                OnPropertyChanged("DataWykonania");
            }
        }
        public int TempOtoczenia
        {
            get
            {
                return tempOtoczenia;
            }
            set
            {
                if (tempOtoczenia == value) return;
                tempOtoczenia = value;
                OnPropertyChanged("TempOtoczenia");
            }
        }
        public int TempPlyty
        {
            get
            {
                return tempPlyty;
            }
            set
            {
                if (tempPlyty == value) return;
                tempPlyty = value;
                OnPropertyChanged("TempPlyty");
            }
        }
        public string MaterialNazwa
        {
            get
            {
                return materialNazwa;
            }
            set
            {
                if (string.Equals(materialNazwa, value, StringComparison.Ordinal)) return;
                materialNazwa = value;
                OnPropertyChanged("MaterialNazwa");
            }
        }
        public string Norma
        {
            get
            {
                return norma;
            }
            set
            {
                if (string.Equals(norma, value, StringComparison.Ordinal)) return;
                norma = value;
                OnPropertyChanged("Norma");
            }
        }
        [Obsolete("Do usunięcia, użyj Bledy")]
        public OcenaZgrzewu Ocena
        {
            get
            {
                return ocena;
            }
            set
            {
                if (EqualityComparer<OcenaZgrzewu>.Default.Equals(ocena, value)) return;
                ocena = value;
                OnPropertyChanged("Ocena");
            }
        }
        public bool Kalibracja
        {
            get
            {
                return kalibracja;
            }
            set
            {
                if (kalibracja == value) return;
                kalibracja = value;
                OnPropertyChanged("Kalibracja");
            }
        }
        public int Numer
        {
            get
            {
                return numer;
            }
            set
            {
                if (numer == value) return;
                numer = value;
                OnPropertyChanged("Numer");
            }
        }
        public int NumerGlobalny
        {
            get
            {
                return numerGlobalny;
            }
            set
            {
                if (numerGlobalny == value) return;
                numerGlobalny = value;
                OnPropertyChanged("NumerGlobalny");
            }
        }
        public OutdoorConditions Srodowisko
        {
            get
            {
                return srodowisko;
            }
            set
            {
                if (Equals(srodowisko, value)) return;
                srodowisko = value;
                OnPropertyChanged("Srodowisko");
            }
        }
        public List<string> Traceability
        {
            get
            {
                return traceability;
            }
            set
            {
                if (Equals(traceability, value)) return;
                traceability = value;
                OnPropertyChanged("Traceability");
            }
        }

        public TypProcesu TypElementu
        {
            get
            {
                return typElementu;
            }

            set
            {
                if (EqualityComparer<TypProcesu>.Default.Equals(typElementu, value)) return;
                typElementu = value;
                OnPropertyChanged("TypElementu");
            }
        }

        public List<RegisterPresuresTime> RegisteredPresures
        {
            get
            {
                return registeredPresures;
            }

            set
            {
                if (Equals(registeredPresures, value)) return;
                registeredPresures = value;
                OnPropertyChanged("RegisteredPresures");
            }
        }

        public List<OcenaZgrzewu> Bledy
        {
            get
            {
                return bledy;
            }

            set
            {
                if (Equals(bledy, value)) return;
                bledy = value;
                OnPropertyChanged("Bledy");
            }
        }

        public string NazwaZestawu
        {
            get
            {
                return nazwaZestawu;
            }

            set
            {
                if (string.Equals(nazwaZestawu, value, StringComparison.Ordinal)) return;
                nazwaZestawu = value;
                OnPropertyChanged("NazwaZestawu");
            }
        }

        public Location Lokalizacja
        {
            get
            {
                return lokalizacja;
            }

            set
            {
                if (Equals(lokalizacja, value)) return;
                lokalizacja = value;
                OnPropertyChanged("Lokalizacja");
            }
        }
        #endregion

        /// <summary>
        /// The three lists start empty so that Deserialize can append to them and Serialize and
        /// ToCSV can loop over them without null checks.
        /// </summary>
        public Zgrzew()
        {
            Traceability = new List<string>();
            RegisteredPresures = new List<RegisterPresuresTime>();
            Bledy = new List<OcenaZgrzewu>();
        }

        /// <summary>
        /// Deserializacja zgrzewy na podstawie przesłanego pakietu parametrów
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static Zgrzew Deserialize(SerializableStruct s)
        {
            // Field ids 1 to 19 match those written by Serialize. Ids 17, 18 and 19 are checked
            // with ExistsID first, so records without them still load.
            var zgrzew = new Zgrzew();

            zgrzew.Numer = s.GetData<ushort>(1);
            zgrzew.NumerGlobalny = s.GetData<ushort>(2);

            // Ambient temperature is stored as a signed byte, so values outside -128..127 do not
            // fit.
            zgrzew.TempOtoczenia = s.GetData<sbyte>(3);

            var srodowisko = s.GetData<SerializableStruct>(4);
            // Weather flags use ids 1 and 3 to 7, with no id 2. SrodowiskoSerialize writes the
            // same ids back.
            OutdoorConditions srod = new OutdoorConditions()
            {
                Slonce = srodowisko.GetData<bool>(1),
                SniegDeszcz = srodowisko.GetData<bool>(3),
                Wiatr = srodowisko.GetData<bool>(4),
                Parasol = srodowisko.GetData<bool>(5),
                Namiot = srodowisko.GetData<bool>(6),
                Ogrzewanie = srodowisko.GetData<bool>(7),
            };
            zgrzew.Srodowisko = srod;

            zgrzew.DataWykonania = s.GetData<SerializableStruct>(5).Cast<DateTime>();
            zgrzew.MaterialNazwa = s.GetData<string>(6);
            zgrzew.Norma = s.GetData<string>(7);

            zgrzew.Kalibracja = s.GetData<bool>(8);
            zgrzew.Ocena = (OcenaZgrzewu)s.GetData<byte>(9);

            var ss = s.GetData<SerializableStruct>(10);
            WelderOperator op = new WelderOperator()
            {
                Code = ss.GetData<string>(1),
                Name = ss.GetData<string>(2),
            };
            zgrzew.Operator = op;

            ss = s.GetData<SerializableStruct>(11);
            ConstructionSite budowa = new ConstructionSite()
            {
                Code = ss.GetData<string>(1),//site code
                Name = ss.GetData<string>(2),//site name
            };
            zgrzew.Budowa = budowa;

            zgrzew.Parametry = ParametryZgrzewania.Deserialize(s.GetData<SerializableStruct>(12));
            zgrzew.ParametryWyk = ParametryZgrzewaniaWyk.Deserialize(s.GetData<SerializableStruct>(13));
            // Every entry of struct 14 is taken as a string. A value of any other type makes Cast
            // throw and the whole record fails to load.
            zgrzew.Traceability.AddRange(
                s.GetData<SerializableStruct>(14)
                .Data
                .Select(d => d.Value)
                .Cast<string>().ToArray()
                );
            // The high nibble holds the process stage and the low nibble the element kind, for
            // example 0x23 gives stage 2 and kind 3.
            var propTyp = s.GetData<byte>(15);
            var typ = new TypProcesu
            {
                Etap = (EtapProcesu)(propTyp >> 4),
                Rodzaj = (RodzajElementu)(propTyp & 0x0F),
            };
            zgrzew.TypElementu = typ;

            // Each entry holds a time type (1), a sampling interval (2) and packed pressure
            // samples (3).
            var regPresury = s.GetData<SerializableStruct>(16); //rejestrowane przyroosty
            if (regPresury != null)
            {
                foreach (var entry in regPresury.Data)
                {
                    // An entry that cannot be read is skipped, so one bad entry does not stop the
                    // rest of the record from loading.
                    try
                    {
                        var reg = new RegisterPresuresTime();
                        var entryStruct = entry.Cast<SerializableStruct>();
                        var timeType = entryStruct.GetData<byte>(1);
                        var timeInterval = entryStruct.GetData<byte>(2);
                        reg.TimeType = (ProcessTimeType)timeType;
                        reg.RegisterInterval = timeInterval;

                        var stram = new MemoryStream(entryStruct.GetData<byte[]>(3));
                        // Samples are 16-bit values in tenths, so a raw 1234 becomes 123.4.
                        while (stram.Position < stram.Length)
                        {
                            var val = (double)stram.ReadUint16() / 10;
                            reg.Presures.Add(val);
                        }

                        zgrzew.RegisteredPresures.Add(reg);
                    }
                    catch (Exception)
                    {

                    }
                }

            }

            if (s.ExistsID(17))
            {
                // Id 17 may hold either a set name (string) or a process-type byte. A byte
                // overrides the type read from id 15, using the same nibble layout.
                var zestawObj = s.GetData<object>(17);
                if (zestawObj is string)
                {
                    zgrzew.NazwaZestawu = (string)zestawObj;
                }
                if (zestawObj is byte)
                {
                    var zestawTypByte = (byte)zestawObj;
                    var zestawTyp = new TypProcesu
                    {
                        Etap = (EtapProcesu)(zestawTypByte >> 4),
                        Rodzaj = (RodzajElementu)(zestawTypByte & 0x0F),
                    };
                    zgrzew.TypElementu = zestawTyp;
                }
            }

            if (s.ExistsID(18))
            {
                // Assessments flagged WysCisMin are dropped. If none are left, one OK entry is
                // added so Bledy is never empty after this branch.
                var ocenyArray = s.GetData<byte[]>(18);
                foreach (var ocenaByte in ocenyArray)
                {
                    var ocena = (OcenaZgrzewu)ocenaByte;
                    if (ocena.Info != StatusPomocniczy.WysCisMin)
                        zgrzew.Bledy.Add(ocena);
                }
                if (zgrzew.Bledy.Count == 0)
                {
                    zgrzew.Bledy.Add(new OcenaZgrzewu { Status = StatusGlowny.OK, Info = StatusPomocniczy.OK });
                }
            }
            else
            {
                // With no id 18, the single older Ocena value becomes the only entry of Bledy.
                zgrzew.Bledy.Add(zgrzew.Ocena);
            }

            // Lokalizacja is always set, so Serialize can call it even when id 19 was missing.
            zgrzew.Lokalizacja = new Location();
            if (s.ExistsID(19))
            {
                var lokalizacja = s.GetData<SerializableStruct>(19);
                zgrzew.Lokalizacja.Deserialize(lokalizacja);
            }

            return zgrzew;
        }
        /// <summary>
        /// Serializacja za pomocą obiektu serializującego
        /// dane obiektu są zapisywane bezpośrednio w buforze
        /// </summary>
        /// <param name="ser"></param>
        /// <param name="id"></param>
        public void Serialize(BinarySerializer ser, byte id = 0)
        {
            // Fields are written in the order and with the ids that Deserialize reads.
            ser.WriteBeginStruct(id);

            // Numer and NumerGlobalny are cut to 16 bits when written, so values above 65535 wrap.
            ser.WriteDataU16(1, (ushort)Numer);//właściwy numer
            ser.WriteDataU16(2, (ushort)NumerGlobalny);//numer z archiwum

            ser.WriteDataS8(3, (sbyte)TempOtoczenia);
            SrodowiskoSerialize(ser, 4);

            DataWykonania.Serialize(ser, 5);

            ser.WriteDataStringACSII(6, MaterialNazwa);
            ser.WriteDataStringACSII(7, Norma);

            ser.WriteDataBool(8, Kalibracja);
            ser.WriteDataU8(9, Ocena.Serialize());

            // Operator, Budowa, Parametry, ParametryWyk, TypElementu, Srodowisko and Lokalizacja
            // are used without null checks, so each must be set before Serialize.
            Operator.Serialize(ser, 10, 0);
            Budowa.Serialize(ser, 11, 50);

            Parametry.Serialize(ser, 12);
            ParametryWyk.Serialize(ser, 13);

            ser.WriteBeginStruct(14);
            foreach (var item in Traceability)
            {
                // Empty traceability codes are skipped, so reading the record back can give a
                // shorter list.
                if (string.IsNullOrEmpty(item))
                    continue;

                ser.WriteDataStringACSII(1, item);
            }
            ser.WriteEndData();

            // Process type always goes out under id 15, and id 17 always carries the set name
            // string. Deserialize therefore reads back a string at id 17.
            ser.WriteDataU8(15, TypElementu.Serialize());
            ser.WriteBeginStruct(16);
            foreach (var reg in RegisteredPresures)
            {
                ser.WriteBeginStruct(0);
                ser.WriteDataU8(1, (byte)reg.TimeType);
                ser.WriteDataU8(2, reg.RegisterInterval);
                var stram = new MemoryStream();
                foreach (var presure in reg.Presures)
                    stram.WriteUint16((ushort)Math.Round(presure * 10));
                ser.WriteDataU8Array(3, stram.ToArray());
                ser.WriteEndData();
            }
            ser.WriteEndData();
            ser.WriteDataStringACSII(17, NazwaZestawu);
            ser.WriteDataU8Array(18, Bledy.Select(o => o.Serialize()).ToArray());
            Lokalizacja.Serialize(ser, 19);

            ser.WriteEndData();
        }

        private void SrodowiskoSerialize(BinarySerializer ser, byte id)
        {
            ser.WriteBeginStruct(id);
            ser.WriteDataBool(1, Srodowisko.Slonce);
            ser.WriteDataBool(3, Srodowisko.SniegDeszcz);
            ser.WriteDataBool(4, Srodowisko.Wiatr);
            ser.WriteDataBool(5, Srodowisko.Parasol);
            ser.WriteDataBool(6, Srodowisko.Namiot);
            ser.WriteDataBool(7, Srodowisko.Ogrzewanie);
            ser.WriteEndData();
        }

        /// <summary>
        /// zamiana wpisu na definicje pliku csv
        /// </summary>
        /// <returns></returns>
        public string ToCSV()//numer;numerGlobalny;tempOtoczenia;srodowisko;data;material;norma;kalibracja;ocena;operator;budowa;
        //parametrySer;parametryWyk;traceabilitySer;
        //typElementu;nazwaZestawu;bledy;lokalizacja;
        {
            // Fields are separated by ';' and the line ends with a trailing ';'. The traceability
            // and error lists are wrapped in braces, with a trailing comma after each item.
            var sb = string.Empty;
            sb += Numer.ToString();
            sb += ";";
            sb += NumerGlobalny.ToString();
            sb += ";";
            sb += TempOtoczenia.ToString();
            sb += ";";
            sb += Srodowisko?.ToString();
            sb += ";";
            // Date and number formatting follows the current culture, so the text can differ
            // between machines.
            sb += DataWykonania.ToString();
            sb += ";";
            sb += MaterialNazwa;
            sb += ";";
            sb += Norma;
            sb += ";";
            sb += Convert.ToByte(Kalibracja).ToString();
            sb += ";";
            sb += Ocena.ToString();
            sb += ";";
            sb += Operator?.ToString();
            sb += ";";
            sb += Budowa?.ToString();
            sb += ";";
            sb += Parametry.ToString();
            sb += ";";
            sb += ParametryWyk.ToString();
            sb += ";";
            sb += "{";
            foreach (var trac in Traceability)
            {
                if (!string.IsNullOrEmpty(trac))
                    sb += trac + ",";
            }
            sb += "}";
            sb += ";";
            sb += TypElementu.ToCSV();
            sb += ";";
            sb += NazwaZestawu;
            sb += ";";
            sb += "{";
            foreach (var item in Bledy)
            {
                sb += $"{item.ToString()},";
            }
            sb += "}";
            sb += ";";
            sb += Lokalizacja?.ToString();
            sb += ";";

            return sb;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Properties pass their names as string literals, so renaming a property also means
        /// updating its string here.
        /// </summary>
        public void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
