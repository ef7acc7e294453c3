/*
 * Reads and writes the device's welding-records file and pushes traceability lists to a connected
 * device. A saved file is one struct holding global settings, owner data, the set data and the
 * list of welds under ids 1 to 4; SaveToStream writes that layout and LoadFromSerializableStruct
 * reads it back. SalvageFromSerializableStruct recovers welds from a damaged file by scanning byte
 * by byte for a 4-byte marker and trying to parse a struct at each hit. WyslijTraceability
 * switches the device window, sends manufacturers and then components in frames sized by the
 * device, and switches back. The nested structs and classes hold one weld's parameters, measured
 * results and grade.
 */
using ClaySharp;
using LanvaVo.Common.Results;
using LanvaVo.Device.Parameters;
using LanvaVo.Device.ZEXNv4;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using Syncfusion.Data.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LanvaVo.Device
{
    public partial class ZEXN4000Device : DeviceBase
    {
        /// <summary>
        /// Load from serializable structure
        /// </summary>
        /// <param name="file"></param>
        public virtual void LoadFromSerializableStruct(SerializableStruct file)
        {
            // Reads the sections by the same ids 1 to 4 that SaveToStream writes, so the two
            // methods must change together.
            this.SettingsGlobalDeserialize(file.GetData<SerializableStruct>(1));
            SerializableStruct wlasc = file.GetData<SerializableStruct>(2);
            this.WlascicielDeserialize(wlasc);
            this.ZestawDeserialize(file.GetData<SerializableStruct>(3));
            this.WeldList = ParseWelds(file.GetData<SerializableStruct>(4));
        }

        // Methods

        /// <summary>
        /// Open file with struct inside
        /// </summary>
        /// <param name="fileData"></param>
        private IResult OpenFileStructFromMemoryDump(object fileData)
        {
            // Any exception, including a failed File.Open during salvage, is turned into an error
            // result carrying the exception message instead of being thrown.
            try
            {
                // A non-string argument gives a null name here, and the open in the salvage step
                // then fails inside this try.
                var name = fileData as string;
                this.WeldsFile = New.WeldsFile();
                this.WeldsFile.FileName = name;
                return this.SalvageFromSerializableStruct();
            }
            catch (Exception err)
            {
                return ResultFactory.Error(new StringMessage("Wyjątek odczytu pliku: '" + err.Message + "'"));
            }
        }
        /// <summary>
        /// Counts failed parses in _parseErrors, keeps the first weld seen for each Number, and
        /// returns Ok only when at least one weld was recovered.
        /// </summary>
        private IResult SalvageFromSerializableStruct()
        {
            // Reset first so the count covers only this scan.
            this._parseErrors = 0;
            using (var stream = File.Open(WeldsFile.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var availableRecords = new System.Collections.ObjectModel.ObservableCollection<object>();
                // Stops once fewer than four bytes remain after the current position, since the
                // marker is four bytes long.
                while (stream.Position < stream.Length - 4)
                {
                    if (stream.ReadUint32() != -33554424)
                    {
                        // Four bytes were consumed, so stepping back three moves the scan one byte
                        // forward: a read at offset 10 ends at 14 and the next read starts at 11.
                        stream.Seek(stream.Position - 3, SeekOrigin.Begin);
                        continue;
                    }
                    // Remembers the offset just past the marker, used below to judge how far the
                    // deserializer ran.
                    long structStart = stream.Position;
                    // Rewinds to the marker itself so the deserializer sees the whole struct
                    // including its opening bytes.
                    stream.Seek(stream.Position - 4, SeekOrigin.Begin);

                    var data = BinarySerializer.Deserialize(stream);

                    dynamic tempRecord = New.Weld();

                    if (WeldsParser<SerializableStruct>.TryParse(data, DeviceType.DeviceBrand, DeviceType.DeviceModel, this.SoftwareVersion,
                        this.dateTimeParser, ref tempRecord))
                    {
                        // Duplicate weld numbers are dropped, so when a record appears twice in
                        // the file the earlier copy wins.
                        if ((availableRecords.Cast<dynamic>().Count(p => p.Number == tempRecord.Number)) == 0)
                        {
                            availableRecords.Add(tempRecord);
                        }
                    }
                    else
                        _parseErrors++;

                    // When struct is more than 1024 bytes after start, likely false data
                    if (stream.Position - structStart > 1024)
                        stream.Seek(structStart + 1, SeekOrigin.Begin);
                }

                // Records are sorted by Number, so the resulting list order does not depend on
                // where records sat in the file.
                WeldList = availableRecords.OrderBy(s => ((dynamic)s).Number).ToObservableCollection();
                string result = WeldList == null || WeldList.Count > 0 ? "Odzyskano dane" : "Nie można otworzyć pliku";

                return WeldList == null || WeldList.Count == 0 ? ResultFactory.Error(new StringMessage(result)) : ResultFactory.Ok(new StringMessage(result));
            }
        }
        /// <summary>
        /// Zapisuje zawartość pliku
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveToFile(string fileName)
        {
            // FileMode.Create truncates an existing file, so a failure inside SaveToStream leaves
            // it partly written.
            using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                this.SaveToStream(file);
            }
        }

        /// <summary>
        /// Writes an outer struct with id 1, the three settings sections with ids 1 to 3, then
        /// struct 4 holding every weld; each weld is written with id 1.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            BinarySerializer ser = new BinarySerializer(stream);
            ser.WriteBeginStruct(1);

            this.SettingsGlobalSerialize(ser, 1);
            this.WlascicielSerialize(ser, 2, 0);
            this.ZestawSerialize(ser, 3, 0);
            ser.WriteBeginStruct(4);

            foreach (dynamic w in this.WeldList)
            {
                w._Weld.Serialize(ser, 1);
            }

            // The two end markers close struct 4 and then the outer struct; dropping either breaks
            // the nesting LoadFromSerializableStruct expects.
            ser.WriteEndData();
            ser.WriteEndData();
        }

        /// <summary>
        /// Wykonaj podstawowe czynności inicjalizacyjne
        /// </summary>
        public override void Initialize()
        {
            // Without a connection nothing is read and Initialized keeps its previous value.
            if (this.Connection.Connected)
            {
                this.PobierzUstawieniaPodstawowe();
                this.Initialized = true;
            }
        }

        /// <summary>
        /// Does nothing when there are no manufacturers; otherwise components are sent too, even if
        /// that list is empty.
        /// </summary>
        public void WyslijTraceability()
        {
            if (this.TraceabilityDataBase.Manufacturers.Count > 0)
            {
                // Window 5 is selected before the transfer and window 0 afterwards; the sleeps
                // give the device time between steps.
                PrzelaczOkno(5);
                Thread.Sleep(100);

                var stream = this.Connection.Stream;
                var mem = new MemoryStream();
                List<byte[]> nameBytesList = new List<byte[]>();

                // Payload layout: a 16-bit count, then per entry the code bytes and one byte with
                // the UTF-16 name length, then all names back to back in the same order.
                mem.WriteUint16((ushort)TraceabilityDataBase.Manufacturers.Count);
                foreach (ITraceabilityManufacturer m in TraceabilityDataBase.Manufacturers)
                {
                    // Code must give at least two ASCII bytes, or Write with count 2 throws.
                    byte[] code = System.Text.Encoding.ASCII.GetBytes(m.Code);
                    byte[] name = System.Text.Encoding.Unicode.GetBytes(m.Name);
                    nameBytesList.Add(name);
                    mem.Write(code, 0, 2);
                    mem.Write(code, 0, 2);
                    // Name length is stored as one byte, so UTF-16 names must stay under 256
                    // bytes, that is 127 characters.
                    mem.WriteByte((byte)name.Length);
                }

                foreach (byte[] arr in nameBytesList)
                {
                    mem.Write(arr, 0, arr.Length);
                }

                // Stays 20 unless the callback for 221 reads a frame size from the device; 20 also
                // selects the short framing below.
                int maxFrameLen = 20;
                Connection.SendData(() =>
                {
                    maxFrameLen = stream.ReadUint16();
                }, 221);

                Connection.SendData(() =>
                {
                    mem.Seek(0, SeekOrigin.Begin);
                    byte[] buff = new byte[maxFrameLen];
                    int frameLen;
                    // Larger frames use 16-bit length prefixes and start with a 16-bit value:
                    // payload length divided by frame size, using integer division.
                    if (maxFrameLen != 20) stream.WriteUint16((ushort)(mem.Length / maxFrameLen));
                    // Each frame is a length prefix plus up to maxFrameLen bytes, and one byte is
                    // read back before the next frame; with 20-byte frames a 45-byte payload goes
                    // out as 20, 20 and 5.
                    while ((frameLen = mem.Read(buff, 0, maxFrameLen)) > 0)
                    {
                        if (maxFrameLen == 20)
                            stream.WriteByte((byte)frameLen);
                        else
                            stream.WriteUint16((ushort)frameLen);
                        stream.Write(buff, 0, frameLen);
                        stream.ReadByte();
                    }
                    // A zero-length prefix ends the transfer, followed by one more byte read back.
                    if (maxFrameLen == 20)
                        stream.WriteByte(0);
                    else
                        stream.WriteUint16(0);
                    stream.ReadByte();
                }, 60);

                // Components
                mem = new MemoryStream();
                nameBytesList = new List<byte[]>();

                mem.WriteUint16((ushort)TraceabilityDataBase.Components.Count);
                foreach (ITraceabilityComponent c in TraceabilityDataBase.Components)
                {
                    byte[] code = System.Text.Encoding.ASCII.GetBytes(c.Code);
                    // Component names are upper-cased before encoding, unlike manufacturer names.
                    byte[] name = System.Text.Encoding.Unicode.GetBytes(c.Name.ToUpper());
                    nameBytesList.Add(name);
                    // Each component header has two code bytes and one name-length byte, with
                    // names appended after all headers.
                    mem.Write(code, 0, 2);
                    mem.WriteByte((byte)name.Length);
                }

                foreach (byte[] arr in nameBytesList)
                {
                    mem.Write(arr, 0, arr.Length);
                }

                Thread.Sleep(500);

                // Same framing as the manufacturer transfer, sent with 61 instead of 60.
                Connection.SendData(() =>
                {
                    mem.Seek(0, SeekOrigin.Begin);
                    byte[] buff = new byte[maxFrameLen];
                    int frameLen;
                    if (maxFrameLen != 20) stream.WriteUint16((ushort)(mem.Length / maxFrameLen));
                    while ((frameLen = mem.Read(buff, 0, maxFrameLen)) > 0)
                    {
                        if (maxFrameLen == 20)
                            stream.WriteByte((byte)frameLen);
                        else
                            stream.WriteUint16((ushort)frameLen);
                        stream.Write(buff, 0, frameLen);
                        stream.ReadByte();
                    }
                    if (maxFrameLen == 20)
                        stream.WriteByte(0);
                    else
                        stream.WriteUint16(0);
                    stream.ReadByte();
                }, 61);

                Thread.Sleep(200);
                PrzelaczOkno(0);
            }
        }

        /// <summary>
        /// Parametry zgrzewania
        /// </summary>
        public struct ParametryZgrzewania
        {
            /// <summary>
            /// Fields map to serializer ids 1 to 16 in declaration order; Deserialize and Serialize
            /// must keep that mapping identical.
            /// </summary>
            public RodzajKsztaltki Ksztaltka { get; set; }
            public string ProducentKod { get; set; }
            public TimeSpan CzasGrzania { get; set; }
            public TimeSpan CzasStudzenia { get; set; }
            public ushort SrednicaI { get; set; }
            public ushort SrednicaII { get; set; }
            public double Napiecie { get; set; }
            public double OporKsztaltki { get; set; }
            public string MaterialNazwa { get; set; }
            public byte KorektaPlus { get; set; }
            public byte KorektaMinus { get; set; }
            public TypWprowadzania Wprowadzanie { get; set; }
            public string Norma { get; set; }
            public ushort CzasGrzaniaBase { get; set; }
            public bool UzytoCentrator { get; set; }
            public bool? OczyszczonoRury { get; set; }

            public static ParametryZgrzewania Deserialize(SerializableStruct ser)
            {
                ParametryZgrzewania p = new ParametryZgrzewania();
                p.Ksztaltka = (RodzajKsztaltki)ser.GetData<byte>(1);
                p.ProducentKod = ser.GetData<string>(2);
                // Heating time is stored in seconds but cooling time in minutes, so both
                // conversions must match Serialize.
                p.CzasGrzania = TimeSpan.FromSeconds(ser.GetData<ushort>(3));
                p.CzasStudzenia = TimeSpan.FromMinutes(ser.GetData<ushort>(4));
                p.SrednicaI = ser.GetData<ushort>(5);
                p.SrednicaII = ser.GetData<ushort>(6);
                p.Napiecie = ser.GetData<double>(7);
                p.OporKsztaltki = ser.GetData<double>(8);
                p.MaterialNazwa = ser.GetData<string>(9);
                p.KorektaPlus = ser.GetData<byte>(10);
                p.KorektaMinus = ser.GetData<byte>(11);
                p.Wprowadzanie = (TypWprowadzania)ser.GetData<byte>(12);
                p.Norma = ser.GetData<string>(13);
                p.CzasGrzaniaBase = ser.GetData<ushort>(14);
                p.UzytoCentrator = ser.GetData<bool>(15);
                // Id 16 is optional; when absent the value stays null, and Serialize writes it
                // only when it has a value, so null survives a round trip.
                if (ser.ExistsID(16))
                    p.OczyszczonoRury = ser.GetData<bool>(16);
                return p;
            }

            public void Serialize(BinarySerializer ser, byte id = 0)
            {
                ser.WriteBeginStruct(id);
                ser.WriteDataU8(1, (byte)this.Ksztaltka);
                ser.WriteDataStringACSII(2, this.ProducentKod);
                // Casting truncates: 90.7 s is stored as 90, and a 150 s cooling time becomes 2
                // minutes.
                ser.WriteDataU16(3, (ushort)this.CzasGrzania.TotalSeconds);
                ser.WriteDataU16(4, (ushort)this.CzasStudzenia.TotalMinutes);
                ser.WriteData(5, this.SrednicaI);
                ser.WriteData(6, this.SrednicaII);
                ser.WriteDataDoublePC(7, this.Napiecie);
                ser.WriteDataDoublePC(8, this.OporKsztaltki);
                ser.WriteDataStringACSII(9, this.MaterialNazwa);
                ser.WriteData(10, this.KorektaPlus);
                ser.WriteData(11, this.KorektaMinus);
                ser.WriteData(12, (byte)this.Wprowadzanie);
                ser.WriteDataStringACSII(13, this.Norma);
                ser.WriteData(14, this.CzasGrzaniaBase);
                ser.WriteData(15, this.UzytoCentrator);
                if (OczyszczonoRury.HasValue)
                    ser.WriteData(16, this.OczyszczonoRury.GetValueOrDefault());
                ser.WriteEndData();
            }
        }
        public struct ParametryZgrzewaniaWyk
        {
            /// <summary>
            /// Measured values written after a weld; ids 1 to 9 are required on read, 10 and 11
            /// optional.
            /// </summary>
            public double TempZewnetrzna { get; set; }
            public double TempWewnetrzna { get; set; }
            public double TempTransformatora { get; set; }
            public ushort NapiecieSieci { get; set; }
            public ushort CzestotliwoscSieci { get; set; }
            public double PradZgrzewania { get; set; }
            public double NapiecieZgrzewania { get; set; }
            public TimeSpan CzasGrzania { get; set; }
            public TimeSpan CzasStudzenia { get; set; }
            public bool WizualnaOcenaZgrzewu { get; set; }
            public double Energy { get; set; }
            public static ParametryZgrzewaniaWyk Deserialize(SerializableStruct ser)
            {
                ParametryZgrzewaniaWyk p = new ParametryZgrzewaniaWyk();
                p.TempZewnetrzna = ser.GetData<double>(1);
                p.TempWewnetrzna = ser.GetData<double>(2);
                p.TempTransformatora = ser.GetData<double>(3);
                p.NapiecieSieci = ser.GetData<ushort>(4);
                p.CzestotliwoscSieci = ser.GetData<ushort>(5);
                p.PradZgrzewania = ser.GetData<double>(6);
                p.NapiecieZgrzewania = ser.GetData<double>(7);
                p.CzasGrzania = TimeSpan.FromSeconds(ser.GetData<ushort>(8));
                // Unlike ParametryZgrzewania, both times here are stored in seconds.
                p.CzasStudzenia = TimeSpan.FromSeconds(ser.GetData<ushort>(9));
                if (ser.ExistsID(10))
                    p.WizualnaOcenaZgrzewu = ser.GetData<bool>(10);
                // A missing id 11 leaves Energy at 0, the same value it gets when written as 0.1
                // or less.
                if (ser.ExistsID(11))
                    p.Energy = ser.GetData<double>(11);
                return p;
            }

            public void Serialize(BinarySerializer ser, byte id = 0)
            {
                ser.WriteBeginStruct(id);
                ser.WriteDataDoublePC(1, this.TempZewnetrzna);
                ser.WriteDataDoublePC(2, this.TempWewnetrzna);
                ser.WriteDataDoublePC(3, this.TempTransformatora);
                ser.WriteData(4, this.NapiecieSieci);
                ser.WriteData(5, this.CzestotliwoscSieci);
                ser.WriteDataDoublePC(6, this.PradZgrzewania);
                ser.WriteDataDoublePC(7, this.NapiecieZgrzewania);
                ser.WriteData(8, (ushort)this.CzasGrzania.TotalSeconds);
                ser.WriteData(9, (ushort)this.CzasStudzenia.TotalSeconds);
                ser.WriteData(10, this.WizualnaOcenaZgrzewu);
                // Energy of 0.1 or below is omitted, so 0.05 reads back as 0.
                if (Energy > 0.1)
                    ser.WriteData(11, this.Energy);
                ser.WriteEndData();
            }
        }
        #region Rekordy
        /// <summary>
        /// Ocena zgrzewania
        /// </summary>
        public class OcenaZgrzewu : ILanguageString
        {
            public StatusGlowny Status { get; set; }
            public StatusPomocniczy Info { get; set; }

            /// <summary>
            /// Shared by all instances and created empty, so Opis returns null until entries are
            /// added for a status.
            /// </summary>
            public static Dictionary<StatusGlowny, string> OcenyNazwy { get; set; }

            static OcenaZgrzewu()
            {
                OcenyNazwy = new Dictionary<StatusGlowny, string>();
            }

            public bool IsOK
            {
                get
                {
                    return this.Status == StatusGlowny.OK;
                }
            }

            public bool HasError
            {
                get
                {
                    // Tests against zero, while IsOK tests against StatusGlowny.OK.
                    return this.Status != 0;
                }
            }
            /// <summary>
            /// Numer błędu zgrzewania
            /// </summary>
            public int NumerBledu
            {
                get
                {
                    // Combines both codes as a two-digit number: Status 3 with Info 2 gives 32.
                    return (byte)this.Status * 10 + (byte)this.Info;
                }
            }
            /// <summary>
            /// Szczegółowy opis wyniku zgrzewania
            /// </summary>
            public string Opis
            {
                get
                {
                    if (OcenyNazwy.ContainsKey(this.Status))
                    {
                        return OcenyNazwy[this.Status];
                    }
                    return null;
                }
            }
            public override string ToString()
            {
                string str = string.Empty;
                // Status 0 prints as "+", and a non-zero Info is appended after a bar: Status 3,
                // Info 2 gives "3|2", while Status 0, Info 0 gives "+".
                str += (this.Status == 0) ? "+" : ((int)this.Status).ToString();
                str += (this.Info != 0) ? '|' + ((int)this.Info).ToString() : "";
                return str;
            }

            public string ToString(string language)
            {
                // The language argument is ignored; output is the same for every language.
                return this.ToString();
            }
        }
        /// <summary>
        /// Pojedynczy zgrzew
        /// </summary>
        public partial class Zgrzew : INotifyPropertyChanged
        {
            private ParametryZgrzewania parametry;
            private ParametryZgrzewaniaWyk parametryWyk;
            private WelderOperator welderOperator;
            private ConstructionSite constructionSite;
            private DateTime dateTime;
            private OcenaZgrzewu ocena;
            private bool kalibracja;
            private int numer;
            private int numerGlobalny;
            private OutdoorConditions outdoorConditions;
            private TraceabilityCodes traceabilityCodes;
            private string infoTekst;
            private Location location;
            private SupplyType supplyType;
            private ZEXN4000Device device;
            /// <summary>
            /// Each weld starts with its own empty error list.
            /// </summary>
            public List<WeldError> Errors = new List<WeldError>();
            public ParametryZgrzewania Parametry
            {
                get
                {
                    return this.parametry;
                }
                set
                {
                    // Compares the old and new structs by value, so assigning an identical
                    // parameter set raises no PropertyChanged.
                    if (EqualityComparer<ParametryZgrzewania>.Default.Equals(this.parametry, value))
                    {
                        return;
                    }
                    this.parametry = value;
                    OnPropertyChanged("Parametry");
                }
            }
        }

        #endregion
    }
}
