/*
 * Drives a welding device over its connection and through saved files. It downloads global
 * settings, owner, operators, construction sites, kits and weld records, uploads them back, polls
 * measurements and sends queued correction factors. Each exchange goes through Connection.SendData
 * with a numeric code and a callback that reads or writes Connection.Stream, mostly as
 * BinarySerializer structs keyed by numeric field ids. The grouped download and upload methods
 * wrap their exchanges between PrzelaczOkno(5) and PrzelaczOkno(0). Correction changes only bump
 * per-quantity queue counters, which WriteCorrections later sends and which make ReadMeasurements
 * skip polling while any is pending. Weld records become IButtWeld objects through
 * DoczolowaWeldParser, which the constructor registers via SelectParser.
 */
using Microsoft.Practices.ServiceLocation;
using LanvaVo.Device.Parameters;
using LanvaVo.Resources;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using Syncfusion.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace LanvaVo.Device
{
    /// <summary>
    /// Abstract base whose virtual Pobierz and Wyslij methods let a subclass replace single
    /// exchanges while the grouped methods keep their call order.
    /// </summary>
    public abstract class DoczolowaDevice : DeviceBase
    {
       
        #region Private Fields

        /// <summary>
        /// Passed to every WeldsParser.TryParse call; it stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private readonly IDateTimeParser dateTimeParser;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Only field initializers run here: the two limited lists, the busy service and the
        /// process settings. The body of the other constructor, including the date-time parser, is
        /// skipped.
        /// </summary>
        public DoczolowaDevice()
        {
        }

        /// <summary>
        /// Builds the default state before anything is read: correction factors start at 1000 with
        /// empty queues and readings at zero. The null check on dateTimeParser comes last, so a
        /// null argument throws only after the rest of this setup has run.
        /// </summary>
        public DoczolowaDevice(IDateTimeParser dateTimeParser)
        {
            // Registers this instance's SelectParser, so weld parsing dispatches to
            // DoczolowaWeldParser.
            WeldsParser.SelectParser = SelectParser;
            _otherSettings = New.OtherSettings();
            _accessControl = ServiceLocator.Current.GetInstance<AccessControl>();
            Battery = New.Battery();
            Battery.Mounted = true;
            Battery.CanConfigure = false;
            Battery.Voltage = 0.0;
            Battery.VoltageCorrection = 1000.0;
            Battery.VoltageCorrectionQueue = 0;
            // Field initializers have already run, so the public property is the same limited
            // instance (MaxCount 10) that the Pobierz and Wyslij methods fill and send.
            ConstructionSiteList = _constructionSiteList;
            // Text for weld status codes 0 to 5; DoczolowaWeldParser stores the numeric status in
            // ErrorCode.
            ErrorDescription = new Dictionary<int, string>
            {
                { 0, Lang.MARK_OK },
                { 1, Lang.MARK_BREAK_T1 },
                { 2, Lang.MARK_BREAK_T2 },
                { 3, Lang.MARK_BREAK_T3 },
                { 4, Lang.MARK_BREAK_T4 },
                { 5, Lang.MARK_BREAK_T5 },
            };
            Hotplate = new Hotplate();
            HydraulicActuator = new HydraulicActuator();
            InputPower = New.InputPower();
            // Input power and outside temperature start like the battery: reading 0, factor 1000,
            // nothing queued.
            InputPower.Voltage = 0;
            InputPower.VoltageCorrection = 1000;
            InputPower.VoltageCorrectionQueue = 0;
            SoftwareVersion = new Version();
            Temperatures = New.Temperatures();
            Temperatures.Outside = 0;
            Temperatures.OutsideCorrection = 1000;
            Temperatures.OutsideCorrectionQueue = 0;
            // 128 * 64 = 8192 for both values, so memory reads as fully free until
            // PobierzPamiecRAM updates Free.
            WelderMemory = new WelderMemory()
            {
                Total = 128 * 64,
                Free = 128 * 64
            };
            // Same sharing as ConstructionSiteList: the public operator list is the limited
            // backing field.
            WelderOperatorList = _welderOperatorList;
            WelderOwner = new Wlasciciel();
            WeldingKits = new WeldingKits();
            WeldsFile = New.WeldsFile();
            WeldsFile.FileExt = ".nzg";

            this.dateTimeParser = dateTimeParser ?? throw new ArgumentNullException(nameof(dateTimeParser));
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Each action, increase or decrease, adds one to the pending-send counter of its quantity
        /// and raises a change notification for that object. These counters feed CorrectionsQueue,
        /// which pauses ReadMeasurements and triggers WriteCorrections. Actions not listed fall
        /// through and change nothing.
        /// </summary>
        protected void EnqueueCorrectionUpdate(DeviceAction deviceAction)
        {
            switch (deviceAction)
            {
                case DeviceAction.IncreaseInputVoltageCorrection:
                    InputPower.VoltageCorrectionQueue++;
                    NotifyPropertyChanged("InputPower");
                    break;
                case DeviceAction.IncreaseHotPlateTemperatureCorrection:
                    Hotplate.TemperatureCorrectionQueue++;
                    NotifyPropertyChanged("Hotplate");
                    break;
                case DeviceAction.IncreaseBatteryVoltageCorrection:
                    Battery.VoltageCorrectionQueue++;
                    NotifyPropertyChanged("Battery");
                    break;
                case DeviceAction.IncreasePressureCorrection:
                    HydraulicActuator.PressureCorrectionQueue++;
                    NotifyPropertyChanged("HydraulicActuator");
                    break;
                case DeviceAction.IncreaseOutsideTemperatureCorrection:
                    Temperatures.OutsideCorrectionQueue++;
                    NotifyPropertyChanged("Temperatures");
                    break;
                case DeviceAction.DecreaseInputVoltageCorrection:
                    InputPower.VoltageCorrectionQueue++;
                    NotifyPropertyChanged("InputPower");
                    break;
                case DeviceAction.DecreaseHotPlateTemperatureCorrection:
                    Hotplate.TemperatureCorrectionQueue++;
                    NotifyPropertyChanged("Hotplate");
                    break;
                case DeviceAction.DecreaseBatteryVoltageCorrection:
                    Battery.VoltageCorrectionQueue++;
                    NotifyPropertyChanged("Battery");
                    break;
                case DeviceAction.DecreasePressureCorrection:
                    HydraulicActuator.PressureCorrectionQueue++;
                    NotifyPropertyChanged("HydraulicActuator");
                    break;
                case DeviceAction.DecreaseOutsideTemperatureCorrection:
                    Temperatures.OutsideCorrectionQueue++;
                    NotifyPropertyChanged("Temperatures");
                    break;
            }
        }

        /// <summary>
        /// Requests code 50 and hands the deserialized reply to SettingsGlobalDeserialize, the same
        /// parser that file loading uses.
        /// </summary>
        public virtual void PobierzUstawieniaGlobalne()
        {
            Connection.SendData(() =>
            {
                var data = BinarySerializer.Deserialize(Connection.Stream);

                SettingsGlobalDeserialize(data);
            }, 50);

        }

        /// <summary>
        /// Reads a global-settings struct by field id. Ids 1 to 6 and 8 are read unconditionally,
        /// and 9 whenever CalibrationDates exists. Ids 10 to 17 and 20 are optional, and a missing
        /// one falls back to a default. Ids 7 and 15, written by SettingsGlobalSerialize, are not
        /// read back.
        /// </summary>
        public void SettingsGlobalDeserialize(SerializableStruct data)
        {
            SerialNumber.Number = data.GetData<ushort>(1);
            // The year is an offset from 2000: byte n gives 2000 + n, the inverse of the
            // subtraction in SettingsGlobalSerialize.
            SerialNumber.ManufactureYear = data.GetData<byte>(2) + 2000;
            // The three bytes become major.minor.build, e.g. {2, 0, 37} gives 2.0.37. The brand
            // checks in WyslijUstawieniaProcesu compare this three-part version.
            SoftwareVersion = new Version(
                data.GetData<byte[]>(3)[0],
                data.GetData<byte[]>(3)[1],
                data.GetData<byte[]>(3)[2]);
            _otherSettings.JezykIdx = data.GetData<byte>(4);
            Protection.PinCodeOnOff = data.GetData<bool>(5);
            _otherSettings.Kontrast = data.GetData<byte>(6);
            DeviceType.DeviceBrand = (DeviceBrand)data.GetData<byte>(8);

            // A missing id 10 or 11 reads as false.
            RecordWelding.Enabled = data.ExistsID(10) && data.GetData<bool>(10);
            RecordWelding.Location = data.ExistsID(11) && data.GetData<bool>(11);

            // A missing or unlisted format string falls back to the first entry of FormatList, so
            // Format ends up holding a listed value. First throws if the list is empty.
            string fmt = data.ExistsID(12) ? data.GetData<string>(12) : "";
            SerialNumber.Format = SerialNumber.FormatList.FirstOrDefault(f => f.Equals(fmt)) ?? SerialNumber.FormatList.First();

            // Each correction arrives as a nested struct written by CorrectionS16Serialize. Only
            // field 2, the factor, is taken; the offset in field 1 is ignored.
            if (data.ExistsID(13))
            {
                var corr = data.GetData<SerializableStruct>(13);
                InputPower.VoltageCorrection = corr.GetData<short>(2);
            }

            if (data.ExistsID(14))
            {
                var corr = data.GetData<SerializableStruct>(14);
                Temperatures.OutsideCorrection = corr.GetData<short>(2);
            }

            if (data.ExistsID(16))
            {
                var corr = data.GetData<SerializableStruct>(16);
                Battery.VoltageCorrection = corr.GetData<short>(2);
            }

            // Reset before the optional read, so a reply without id 17 clears an earlier true. The
            // result is then mirrored into ManualDrainValve when one exists.
            _otherSettings.ZrzutReczny = false;
            if (data.ExistsID(17))
                _otherSettings.ZrzutReczny = data.GetData<bool>(17);
            if (ManualDrainValve != null)
                ManualDrainValve.Installed = _otherSettings.ZrzutReczny;

            if (CalibrationDates != null)
            {
                // Id 9 is read without an ExistsID check whenever CalibrationDates exists, while
                // the validity date in id 20 is optional.
                CalibrationDates.Date = data.GetData<SerializableStruct>(9).Cast<DateTime>();
                if (data.ExistsID(20))
                    CalibrationDates.ValidityDate = data.GetData<SerializableStruct>(20).Cast<DateTime>();
            }
        }

        /// <summary>
        /// Full download in fixed order. Global settings come first because they set
        /// SoftwareVersion and DeviceBrand, which weld parsing and WyslijUstawieniaProcesu depend
        /// on.
        /// </summary>
        public virtual void PobierzUstawieniaPodstawowe()
        {
            PrzelaczOkno(5);
            PobierzUstawieniaGlobalne();
            PobierzWlasciciel();
            PobierzOperatorzy();
            PobierzBudowy();
            PobierzZajetoscPamieciZgrzewow();
            PobierzTempPlyty();
            PobierzZestawy();
            PobierzUstawieniaProcesu();
            PrzelaczOkno(0);
        }

        /// <summary>
        /// Code 207 reply: field 1 is used space and field 2 is capacity, both unsigned 16-bit.
        /// </summary>
        private void PobierzZajetoscPamieciZgrzewow()
        {
            Connection.SendData(() =>
            {
                var data = BinarySerializer.Deserialize(Connection.Stream);
                RecordWelding.UsedSpace = data.GetData<ushort>(1);
                RecordWelding.Capacity = data.GetData<ushort>(2);
            }, 207);
        }

        /// <summary>
        /// Code 21: owner data is deserialized into the existing Wlasciciel object, then
        /// WelderOwner is re-announced so bindings refresh.
        /// </summary>
        private void PobierzWlasciciel()
        {
            Connection.SendData(() =>
            {
                var data = BinarySerializer.Deserialize(Connection.Stream);
                ((Wlasciciel)WelderOwner).Deserialize(data);
                NotifyPropertyChanged("WelderOwner");
            }, 21);
        }

        /// <summary>
        /// AutoFillEmptyList is switched off around Clear and the refill, so the list's empty-list
        /// handling does not act on the momentary empty state. It is switched back on after the
        /// code 31 reply is added. Each entry of the reply's Data becomes one WelderOperator.
        /// </summary>
        private void PobierzOperatorzy()
        {
            _welderOperatorList.AutoFillEmptyList = false;
            _welderOperatorList.Clear();
            Connection.SendData(() =>
            {
                var data = BinarySerializer.Deserialize(Connection.Stream);
                foreach (DataSerialized item in data.Data)
                {
                    var welder = new WelderOperator();
                    welder.Deserialize(item.Cast<SerializableStruct>());
                    _welderOperatorList.Add(welder);
                }
            }, 31);
            _welderOperatorList.AutoFillEmptyList = true;
        }

        /// <summary>
        /// Same pattern as PobierzOperatorzy, applied to construction sites and answered under code
        /// 36.
        /// </summary>
        private void PobierzBudowy()
        {
            _constructionSiteList.AutoFillEmptyList = false;
            _constructionSiteList.Clear();
            Connection.SendData(() =>
            {
                var data = BinarySerializer.Deserialize(Connection.Stream);
                foreach (DataSerialized item in data.Data)
                {
                    var site = new ConstructionSite();
                    site.Deserialize(item.Cast<SerializableStruct>());
                    _constructionSiteList.Add(site);
                }
            }, 36);
            _constructionSiteList.AutoFillEmptyList = true;
        }

        /// <summary>
        /// Tries the whole-list reply of code 40 first. Only if that yields no welds, from an empty
        /// reply or from every record failing to parse, does it fall back to code 41, which streams
        /// records one at a time.
        /// </summary>
        public virtual void PobierzZgrzewy()
        {
            PrzelaczOkno(5);
            Connection.SendData(() =>
            {
                var data = BinarySerializer.Deserialize(Connection.Stream);
                WeldList = ParseWelds(data);
            }, 40);
            if (WeldList.Count == 0)
            {
                Connection.SendData(() =>
                {
                    var list = new ObservableCollection<object>();
                    // Reads the record count, then for each record two 16-bit words that are read
                    // and discarded before the record struct itself.
                    var welds_N = Connection.Stream.ReadUint16();
                    for (var wi = 0; wi < welds_N; wi++)
                    {
                        Connection.Stream.ReadUint16();
                        Connection.Stream.ReadUint16();
                        // A record that throws is logged and skipped, and the loop moves on to the
                        // next one.
                        try
                        {
                            var weldSerialized = BinarySerializer.Deserialize(Connection.Stream);
                            dynamic welded = New.Weld();
                            if (WeldsParser<SerializableStruct>.TryParse(weldSerialized, DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion, dateTimeParser, ref welded))
                            {
                                list.Add(welded);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                        // One byte of 1 is written after every record, parsed or not, before the
                        // next record is read.
                        Connection.Stream.WriteByte(1);
                    }
                    // WeldList is replaced only after the whole stream has been read.
                    WeldList = list;
                }, 41);
            }
            PrzelaczOkno(0);
        }

        /// <summary>
        /// Parses every weld struct; records that fail TryParse or throw are counted in _parseErrors.
        /// </summary>
        private ObservableCollection<object> ParseWelds(SerializableStruct bs)
        {
            var arr = new ObservableCollection<object>();
            // The counter restarts at zero on each call. After LoadFromSerializableStruct it
            // therefore reflects that file alone, and LoadFromFileTool uses it to decide whether
            // to salvage.
            _parseErrors = 0;
            foreach (DataSerialized w in bs.Data)
            {
                try
                {
                    dynamic result = New.Weld();
                    // Each entry's Value must be a SerializableStruct; any other type throws
                    // InvalidCastException, which the catch counts as an error.
                    if (WeldsParser<SerializableStruct>.TryParse((SerializableStruct)w.Value,
                        DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion,
                        dateTimeParser, ref result))
                        arr.Add(result);
                    else _parseErrors++;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    _parseErrors++;
                }
            }
            return arr;
        }

        /// <summary>
        /// The code 55 reply holds process settings under field ids 1 to 14, all read
        /// unconditionally.
        /// </summary>
        public virtual void PobierzUstawieniaProcesu()
        {
            Connection.SendData(() =>
            {
                var data = BinarySerializer.Deserialize(Connection.Stream);

                _settingsProces.SrednicaIdx = data.GetData<byte>(1);
                _settingsProces.SDRIdx = data.GetData<byte>(2);
                _settingsProces.MaterialIdx = data.GetData<byte>(3);
                _settingsProces.UrzadzeniaIdx = data.GetData<byte>(4);
                // Field 4 fills both UrzadzeniaIdx and the kit selection, so the selected kit
                // follows the device's stored index.
                WeldingKits.WeldingKitIndex = data.GetData<byte>(4);
                _settingsProces.TemperaturaPlyty = data.GetData<ushort>(5);
                _settingsProces.SprawnoscSilownika = data.GetData<byte>(6);
                _settingsProces.KorektaTemperatury = data.GetData<sbyte>(7);
                _settingsProces.PrzetwornikPrzelicznik = data.GetData<ushort>(8);
                _settingsProces.OperatorIDx = data.GetData<byte>(9);
                _settingsProces.BudowaIDx = data.GetData<byte>(10);
                _settingsProces.AutoWyjeciePlyty = data.GetData<bool>(11);
                _settingsProces.UzytTempWybranej = data.GetData<bool>(12);
                _settingsProces.GrzeniePrzyFrezowaniu = data.GetData<bool>(13);
                _settingsProces.CzasOdjazdu = data.GetData<byte>(14);
            }, 55);
        }

        /// <summary>
        /// The kit list is cleared inside the callback, just before the code 57 reply is read. Each
        /// entry's Value is cast to SerializableStruct and becomes one Zestaw.
        /// </summary>
        public virtual void PobierzZestawy()
        {
            Connection.SendData(() =>
            {
                WeldingKits.WeldingKitList.Clear();
                var data = BinarySerializer.Deserialize(Connection.Stream);
                foreach (DataSerialized item in data.Data)
                {
                    var zestaw = new Zestaw();
                    zestaw.Deserialize((SerializableStruct)item.Value);
                    WeldingKits.WeldingKitList.Add(zestaw);
                }
                NotifyPropertyChanged("WeldingKits");
            }, 57);
        }

        /// <summary>
        /// Code 205: temperature is rounded to one decimal (215.47 gives 215.5) and the maximum is
        /// truncated by the int cast (230.9 gives 230). Any exception is swallowed, so fields
        /// assigned before the failing one keep their new values and the rest keep their old ones.
        /// </summary>
        public virtual void PobierzTempPlyty()
        {
            Connection.SendData(() =>
            {
                var data = BinarySerializer.Deserialize(Connection.Stream);
                try
                {
                    Hotplate.Temperature = Math.Round(data.GetData<double>(1), 1);
                    Hotplate.MaxTemperature = (int)data.GetData<double>(2);
                    Hotplate.Power = data.GetData<short>(3);
                }
                catch (Exception) { }
            }, 205);

        }

        /// <summary>
        /// Writes the given id byte under code 5 and reads one reply byte, then waits 100 ms
        /// whatever the reply was. Id 5 opens and id 0 closes each grouped exchange in this class.
        /// </summary>
        private void PrzelaczOkno(byte id)
        {
            Connection.SendData(() =>
            {
                Connection.Stream.WriteByte(id);
                Connection.Stream.ReadByte();
            }, 5);
            Thread.Sleep(100);
        }

        /// <summary>
        /// Code 200 returns free memory as a bare 16-bit value with no struct around it.
        /// </summary>
        public virtual void PobierzPamiecRAM()
        {
            Connection.SendData(() =>
            {
                WelderMemory.Free = Connection.Stream.ReadUint16();
            }, 200);
        }

        /// <summary>
        /// Code 206: writes a single 1 and waits for one reply byte.
        /// </summary>
        public virtual void FormatPamieciZgrzewow()
        {
            Connection.SendData(() =>
            {
                Connection.Stream.WriteByte(1);
                Connection.Stream.ReadByte();
            }, 206);
        }

        /// <summary>
        /// Code 53 upload of the global settings with 200 ms pauses inside, then a further 500 ms
        /// before the callback ends.
        /// </summary>
        private void WyslijUstawieniaGlobalne()
        {
            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                SettingsGlobalSerialize(ser, 0, 200);
                Thread.Sleep(500);
            }, 53);
        }

        /// <summary>
        /// Writes the struct that SettingsGlobalDeserialize reads, under struct id id. The sleep
        /// value sets the pauses between groups of fields: 200 for the device link, 0 from
        /// SaveToStream, where the serializer also has UseDelays off. Missing objects fall back to
        /// defaults: DateTime.Now for both calibration dates and 1000 for each correction factor.
        /// </summary>
        public void SettingsGlobalSerialize(BinarySerializer ser, byte id = 0, int sleep = 200)
        {
            ser.WriteBeginStruct(id);
            ser.WriteDataU16(1, (ushort)SerialNumber.Number);
            ser.WriteDataU8(2, (byte)(SerialNumber.ManufactureYear - 2000));
            ser.WriteDataU8Array(3, new byte[] { (byte)SoftwareVersion.Major, (byte)SoftwareVersion.Minor, (byte)SoftwareVersion.Build });
            ser.WriteDataU8(4, _otherSettings.JezykIdx);
            ser.WriteDataBool(5, Protection.PinCodeOnOff);
            ser.WriteDataU8(6, _otherSettings.Kontrast);
            Thread.Sleep(sleep);
            // Id 7 carries the model description as ASCII; it is written here, but
            // SettingsGlobalDeserialize does not read it.
            ser.WriteDataStringACSII(7, DeviceType.DeviceModel.GetDescription());
            Thread.Sleep(sleep);
            ser.WriteDataU8(8, (byte)DeviceType.DeviceBrand);
            (CalibrationDates != null ? CalibrationDates.Date : DateTime.Now).Serialize(ser, 9);

            ser.WriteDataBool(10, RecordWelding.Enabled);
            ser.WriteDataBool(11, RecordWelding.Location);


            Thread.Sleep(sleep);
            ser.WriteDataStringACSII(12, SerialNumber.Format);
            Thread.Sleep(sleep);

            CorrectionS16Serialize(ser, 13, 0, (short)(InputPower?.VoltageCorrection ?? 1000));
            CorrectionS16Serialize(ser, 14, 0, (short)(Temperatures?.OutsideCorrection ?? 1000));
            // Id 15 always carries a factor of 1000, independent of device state.
            CorrectionS16Serialize(ser, 15, 0, 1000);
            CorrectionS16Serialize(ser, 16, 0, (short)(Battery?.VoltageCorrection ?? 1000));

            // The live ManualDrainValve state is copied into the settings first, so the value
            // written and the one kept in _otherSettings agree.
            if (ManualDrainValve != null)
                _otherSettings.ZrzutReczny = ManualDrainValve.Installed;
            ser.WriteDataBool(17, _otherSettings.ZrzutReczny);
            (CalibrationDates != null ? CalibrationDates.ValidityDate : DateTime.Now).Serialize(ser, 20);
            ser.WriteEndData();

            Thread.Sleep(sleep);
        }

        /// <summary>
        /// Code 58: reads one byte before starting and sends the kit count as a byte. For each kit
        /// it updates the busy text, writes the kit's struct with 200 ms pauses, and reads one byte
        /// between 200 ms waits. The value of that byte is not checked.
        /// </summary>
        private void WyslijZestawy()
        {
            Connection.SendData(() =>
            {
                Connection.Stream.ReadByte();
                Connection.Stream.WriteByte((byte)WeldingKits.WeldingKitList.Count);
                foreach (var zestaw in WeldingKits.WeldingKitList)
                {
                    _busyService.UpdateBusyText(Lang.UpdatingDataMessage + " - " + Lang.WeldingKit + " - " + zestaw.Name);
                    var serializer = new BinarySerializer(Connection.Stream);
                    ((Zestaw)zestaw).Serialize(serializer, 0, 200);
                    Thread.Sleep(200);
                    Connection.Stream.ReadByte();
                    Thread.Sleep(200);
                }
            }, 58);
        }

        /// <summary>
        /// Code 51 writes a raw, fixed-order byte layout rather than a keyed struct, so the order
        /// here is the format. The fields are: serial number, year minus 2000, PIN flag, brand,
        /// calibration date, 20-byte model name, kit index, a zero byte and the recording flag.
        /// Brand- and version-dependent extras follow.
        /// </summary>
        private void WyslijUstawieniaProcesu()
        {
            Connection.SendData(() =>
            {
                Thread.Sleep(200);

                Connection.Stream.WriteUint16((ushort)SerialNumber.Number);
                Connection.Stream.WriteByte((byte)(SerialNumber.ManufactureYear - 2000));
                Connection.Stream.WriteByte((byte)(Protection.PinCodeOnOff ? 1 : 0));
                Connection.Stream.WriteByte((byte)DeviceType.DeviceBrand);
                Connection.Stream.WriteDateTime(CalibrationDates?.Date ?? DateTime.Now);
                Thread.Sleep(200);
                // The name is padded with NULs to 20 characters and exactly 20 bytes are sent. A
                // longer description is cut to its first 20 bytes, and characters outside ASCII
                // are encoded as '?'.
                var model = DeviceType.DeviceModel.GetDescription().PadRight(20, '\0');
                var modelBytes = Encoding.ASCII.GetBytes(model);
                Connection.Stream.Write(modelBytes, 0, 20);
                Thread.Sleep(200);
                Connection.Stream.WriteByte((byte)WeldingKits.WeldingKitIndex);
                Thread.Sleep(500);
                Connection.Stream.WriteByte(0);
                Connection.Stream.WriteByte((byte)(RecordWelding.Enabled ? 1 : 0));
                Thread.Sleep(200);
                // UHEN25 above 2.0.36 (2.0.37, not 2.0.36 itself) adds the location flag. RZEN2000
                // above 1.0.6 adds the serial-number format as a length byte followed by its ASCII
                // bytes, e.g. a 6-character format sends 6 and then six bytes.
                if (DeviceType.DeviceBrand == DeviceBrand.UHEN25 && SoftwareVersion > new Version(2, 0, 36))
                    Connection.Stream.WriteByte((byte)(RecordWelding.Location ? 1 : 0));
                if (DeviceType.DeviceBrand == DeviceBrand.RZEN2000 && SoftwareVersion > new Version(1, 0, 6))
                {
                    var fmt = Encoding.ASCII.GetBytes(SerialNumber.Format);
                    Connection.Stream.WriteByte((byte)fmt.Length);
                    Connection.Stream.Write(fmt, 0, fmt.Length);
                }
                Thread.Sleep(200);
            }, 51);
        }

        /// <summary>
        /// Uploads owner, operators and sites, then kits only for service access, then process
        /// settings, announcing each step in the busy text.
        /// </summary>
        public virtual void WyslijUstawieniaPodstawowe()
        {
            PrzelaczOkno(5);

            _busyService.UpdateBusyText(Lang.UpdatingDataMessage + " - " + Lang.WelderOwner);
            WyslijWlasciciel();
            _busyService.UpdateBusyText(Lang.UpdatingDataMessage + " - " + Lang.Operators);
            WyslijOperatorzy();
            _busyService.UpdateBusyText(Lang.UpdatingDataMessage + " - " + Lang.ConstructionSite);
            WyslijBudowy();
            if (_accessControl.IsService)
                WyslijZestawy();
            _busyService.UpdateBusyText(Lang.UpdatingDataMessage + " - " + Lang.Settings);
            WyslijUstawieniaProcesu();
            PrzelaczOkno(0);
        }

        /// <summary>
        /// Advanced upload: device date, then global settings (busy text 1/2), then process
        /// settings (2/2).
        /// </summary>
        public void WyslijUstZaawansowane()
        {
            PrzelaczOkno(5);

            _busyService.UpdateBusyText(Lang.UpdatingDataMessage + " - " + Lang.Date);
            WyslijDate();
            _busyService.UpdateBusyText(Lang.UpdatingDataMessage + " - " + Lang.Settings + " 1/2");
            WyslijUstawieniaGlobalne();
            _busyService.UpdateBusyText(Lang.UpdatingDataMessage + " - " + Lang.Settings + " 2/2");
            WyslijUstawieniaProcesu();

            PrzelaczOkno(0);
        }

        /// <summary>
        /// Packs five bytes: year minus 2000, month, day, hour and minute; seconds are not sent.
        /// The array is built before the exchange, so it holds WelderDate as it was at call time.
        /// </summary>
        private void WyslijDate()
        {
            var arr = new byte[] { (byte)(WelderDate.Year - 2000), (byte)WelderDate.Month, (byte)WelderDate.Day, (byte)WelderDate.Hour, (byte)WelderDate.Minute };
            Connection.SendData(() =>
            {
                Connection.Stream.Write(arr, 0, 5);
                Thread.Sleep(150);
            }, 10);
        }

        /// <summary>
        /// Code 35: sends the site count as a byte, then reads one byte per site. A site is
        /// serialized only when that byte is 1; any other value, including -1 at end of stream,
        /// skips the site and the loop moves on.
        /// </summary>
        private void WyslijBudowy()
        {
            Connection.SendData(() =>
            {
                Connection.Stream.WriteByte((byte)_constructionSiteList.Count);
                for (int i = 0; i < _constructionSiteList.Count; i++)
                {
                    if (Connection.Stream.ReadByte() == 1)
                    {
                        var serializer = new BinarySerializer(Connection.Stream);
                        ((ConstructionSite)_constructionSiteList[i]).Serialize(serializer, 0, 50);
                        Thread.Sleep(150);
                    }
                }
            }, 35);
        }

        /// <summary>
        /// Same handshake as WyslijBudowy, used for operators under code 30.
        /// </summary>
        private void WyslijOperatorzy()
        {
            Connection.SendData(() =>
            {
                Connection.Stream.WriteByte((byte)_welderOperatorList.Count);
                for (int i = 0; i < _welderOperatorList.Count; i++)
                {
                    if (Connection.Stream.ReadByte() == 1)
                    {
                        var serializer = new BinarySerializer(Connection.Stream);
                        ((WelderOperator)_welderOperatorList[i]).Serialize(serializer, 0, 50);
                        Thread.Sleep(150);
                    }
                }
            }, 30);
        }

        /// <summary>
        /// Code 20: one struct with id 1 holding Name1, Name2 and Address1 as Unicode strings,
        /// written 150 ms apart.
        /// </summary>
        private void WyslijWlasciciel()
        {
            Connection.SendData(() =>
            {
                var serializer = new BinarySerializer(Connection.Stream);
                serializer.WriteBeginStruct(1);
                serializer.WriteDataStringUNICODE(1, WelderOwner.Name1);
                Thread.Sleep(150);
                serializer.WriteDataStringUNICODE(2, WelderOwner.Name2);
                Thread.Sleep(150);
                serializer.WriteDataStringUNICODE(3, WelderOwner.Address1);
                Thread.Sleep(150);
                serializer.WriteEndData();
                Thread.Sleep(150);
            }, 20);
        }

        /// <summary>
        /// Code 202 with field 1 set to 3, followed by four correction structs (ids 2 to 5), each
        /// with offset 0 and the current factor. The battery factor is nullable here, so .Value
        /// throws InvalidOperationException when it has no value.
        /// </summary>
        public void WyslijKorekty()
        {
            Connection.SendData(() =>
            {
                var serializer = new BinarySerializer(Connection.Stream);
                serializer.WriteBeginStruct(1);
                serializer.WriteDataU8(1, 3);
                CorrectionS16Serialize(serializer, 2, 0, (short)InputPower.VoltageCorrection);
                CorrectionS16Serialize(serializer, 3, 0, (short)Temperatures.OutsideCorrection);
                CorrectionS16Serialize(serializer, 4, 0, (short)HydraulicActuator.PressureCorrection);
                CorrectionS16Serialize(serializer, 5, 0, (short)Battery.VoltageCorrection.Value);
                serializer.WriteEndData();
                Thread.Sleep(150);
            }, 202);
        }

        /// <summary>
        /// Shares code 202 with WyslijKorekty but writes field 1 as 2, flushes, and checks the port
        /// buffer after 50 ms. With fewer than two bytes waiting it returns and leaves the readings
        /// unchanged. Otherwise fields 1 to 4 fill input voltage, outside temperature, pressure and
        /// battery voltage.
        /// </summary>
        public void PobierzPomiary()
        {
            Connection.SendData(() =>
            {
                BinarySerializer ser = new BinarySerializer(Connection.Stream);
                ser.WriteBeginStruct(1);
                ser.WriteDataU8(1, 2);
                ser.WriteEndData();

                Connection.Stream.Flush();
                Thread.Sleep(50);
                if (Connection.Usart.BytesToRead < 2)
                {
                    return;
                }
                var data = BinarySerializer.Deserialize(Connection.Stream);
                InputPower.Voltage = data.GetData<double>(1);
                Temperatures.Outside = data.GetData<double>(2);
                HydraulicActuator.Pressure = data.GetData<double>(3);
                Battery.Voltage = data.GetData<double>(4);
                NotifyPropertyChanged("InputPower");
                NotifyPropertyChanged("Temperatures");
                NotifyPropertyChanged("HydraulicActuator");
                NotifyPropertyChanged("Battery");

            }, 202);
        }

        /// <summary>
        /// Loads a saved file by parsing WeldsFile.FileData, and falls back to scanning the file on
        /// disk when any weld failed. It then sets fixed recording stats: capacity 3000 and used
        /// space equal to the weld count.
        /// </summary>
        protected void LoadFromFileTool()
        {
            LoadFromSerializableStruct(WeldsFile.FileData as SerializableStruct);

            if (_parseErrors > 0)
            {
                SalvageFromSerializableStruct();
            }
            RecordWelding.Enabled = true;
            RecordWelding.Capacity = 3000;
            RecordWelding.UsedSpace = WeldList.Count;
            RecordWelding.UsageText = null;

            _welderOperatorList.AutoFillEmptyList = false;
            _welderOperatorList.Clear();
            _constructionSiteList.AutoFillEmptyList = false;
            _constructionSiteList.Clear();

            // Adds one operator and one site per distinct Code in the welds' raw records, keeping
            // the first name seen for each code. For example, welds with operator codes 3, 3 and 7
            // give two operators.
            foreach (dynamic zgrzew in WeldList)
            {
                if (_welderOperatorList.FirstOrDefault(oper => oper.Code == zgrzew._Weld.Operator.Code) == null)
                {
                    _welderOperatorList.Add(new WelderOperator
                    {
                        Code = zgrzew._Weld.Operator.Code,
                        Name = zgrzew._Weld.Operator.Name,
                    });
                }

                if (_constructionSiteList.FirstOrDefault(bud => bud.Code == zgrzew._Weld.Budowa.Code) == null)
                {
                    _constructionSiteList.Add(new ConstructionSite
                    {
                        Code = zgrzew._Weld.Budowa.Code,
                        Name = zgrzew._Weld.Budowa.Name,
                    });
                }
            }

            _welderOperatorList.AutoFillEmptyList = true;
            _constructionSiteList.AutoFillEmptyList = true;
            // Initialized is set only after this 500 ms wait and after both lists are back in
            // auto-fill mode.
            Thread.Sleep(500);
            Initialized = true;
        }

        /// <summary>
        /// The file layout mirrors SaveToStream: id 1 holds global settings, 2 the owner, 3 one
        /// welding kit and 4 the weld list. The kit is added to the existing kit list without
        /// clearing it.
        /// </summary>
        public virtual void LoadFromSerializableStruct(SerializableStruct file)
        {
            SettingsGlobalDeserialize(file.GetData<SerializableStruct>(1));

            ((Wlasciciel)WelderOwner).Deserialize(file.GetData<SerializableStruct>(2));
            var zestaw = new Zestaw();
            zestaw.Deserialize(file.GetData<SerializableStruct>(3));
            WeldingKits.WeldingKitList.Add(zestaw);

            WeldList = ParseWelds(file.GetData<SerializableStruct>(4));
        }

        /// <summary>
        /// Byte-by-byte recovery scan of the file at WeldsFile.FileName for weld structs that begin
        /// with a fixed four-byte key, followed by parsing each one found.
        /// </summary>
        private void SalvageFromSerializableStruct()
        {
            _parseErrors = 0;
            using (Stream stream = File.Open(WeldsFile.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var list = new ObservableCollection<object>();
                // The scan stops once the position reaches Length - 4.
                while (stream.Position < stream.Length - 4)
                {
                    uint key = (uint)stream.ReadUint32();
                    if (key != 0xFE00_0008)
                    {
                        // On no match, the stream steps back three bytes so the next four-byte
                        // read starts one byte later, sliding the window over every offset.
                        stream.Seek(stream.Position - 3, SeekOrigin.Begin);
                        continue;
                    }

                    // curPos is the offset just after the key, and the stream is rewound four
                    // bytes so Deserialize starts at the key itself. For example, with the key at
                    // 100, curPos is 104 and reading resumes at 100.
                    long curPos = stream.Position;
                    stream.Seek(stream.Position - 4, SeekOrigin.Begin);

                    var weldSerialized = BinarySerializer.Deserialize(stream);
                    dynamic welded = New.Weld();
                    if (WeldsParser<SerializableStruct>.TryParse(weldSerialized, DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion, dateTimeParser, ref welded))
                    {
                        // A weld whose Number is already in the list is dropped, so a record found
                        // twice counts once.
                        if (list.Count(p => ((dynamic)p).Number == welded.Number) <= 0)
                        {
                            list.Add(welded);
                        }
                    }
                    else
                    {
                        _parseErrors++;
                    }
                    // If the read ran more than 1024 bytes past the key, the scan restarts one
                    // byte after curPos, so records inside that span are still reached. For
                    // example, curPos 104 and position 1300 (1196 bytes on) rewinds to 105.
                    if (stream.Position - curPos > 1024)
                    {
                        stream.Seek(curPos + 1, SeekOrigin.Begin);
                    }
                }
                // The result is ordered by weld Number.
                WeldList = list.OrderBy(s => ((dynamic)s).Number).ToObservableCollection();
            }
        }

        /// <summary>
        /// FileMode.Create makes a new file or truncates an existing one before SaveToStream writes
        /// into it.
        /// </summary>
        public virtual void SaveToFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            SaveToStream(file);
            file.Close();
        }

        /// <summary>
        /// Writes the layout LoadFromSerializableStruct reads. Outer struct 1 holds global settings
        /// (id 1, no pauses), the owner (2), the current kit (3) and struct 4 with every weld's raw
        /// record under id 1. The two WriteEndData calls close struct 4 and then struct 1.
        /// </summary>
        public virtual void SaveToStream(Stream stream)
        {
            BinarySerializer ser = new BinarySerializer(stream) { UseDelays = false };
            ser.WriteBeginStruct(1);
            SettingsGlobalSerialize(ser, 1, 0);
            ((Wlasciciel)WelderOwner).Serialize(ser, 2);
            (WeldingKits.CurrentWeldingKit as Zestaw).Serialize(ser, 3, 0);
            ser.WriteBeginStruct(4);
            foreach (dynamic weld in WeldList)
                weld._Weld.Serialize(ser, 1);
            ser.WriteEndData();
            ser.WriteEndData();
        }

        /// <summary>
        /// Polls hotplate, free memory and measurements, and skips all three while any correction
        /// is pending.
        /// </summary>
        protected void ReadMeasurements()
        {
            if (CorrectionsQueue == 0)
            {
                PobierzTempPlyty();
                PobierzPamiecRAM();
                PobierzPomiary();
            }
        }

        /// <summary>
        /// Sends all current factors in one WyslijKorekty, then lowers each queue by one and clamps
        /// the result to 1 or 0: 3 becomes 1, 1 becomes 0, and 0 stays 0. A queue left at 1
        /// triggers one more send on the next call.
        /// </summary>
        protected void WriteCorrections()
        {
            if (CorrectionsQueue > 0)
            {
                WyslijKorekty();
                if (Hotplate != null) Hotplate.TemperatureCorrectionQueue = --Hotplate.TemperatureCorrectionQueue > 0 ? 1 : 0;
                if (InputPower != null) InputPower.VoltageCorrectionQueue = --InputPower.VoltageCorrectionQueue > 0 ? 1 : 0;
                if (Battery != null) Battery.VoltageCorrectionQueue = --Battery.VoltageCorrectionQueue > 0 ? 1 : 0;
                if (HydraulicActuator != null) HydraulicActuator.PressureCorrectionQueue = --HydraulicActuator.PressureCorrectionQueue > 0 ? 1 : 0;
                if (Temperatures != null) Temperatures.OutsideCorrectionQueue = --Temperatures.OutsideCorrectionQueue > 0 ? 1 : 0;
                NotifyPropertyChanged("Hotplate");
                NotifyPropertyChanged("InputPower");
                NotifyPropertyChanged("Battery");
                NotifyPropertyChanged("HydraulicActuator");
                NotifyPropertyChanged("Temperatures");
            }
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Writes a nested struct under id, with field 1 the offset and field 2 the factor, both
        /// signed 16-bit. SettingsGlobalDeserialize reads back only field 2.
        /// </summary>
        public void CorrectionS16Serialize(BinarySerializer data, byte id, short offset, short factor)
        {
            data.WriteBeginStruct(id);
            data.WriteData(1, offset);
            data.WriteData(2, factor);
            data.WriteEndData();
        }

        #endregion Public Methods

        #region Private Fields

        /// <summary>
        /// Backing list for ConstructionSiteList, limited by MaxCount 10. The field initializer
        /// creates it, so it exists before either constructor body runs.
        /// </summary>
        private LimitedConstructionSiteList _constructionSiteList = new LimitedConstructionSiteList() { MaxCount = 10 };

        /// <summary>
        /// Backing list for WelderOperatorList, with the same MaxCount of 10.
        /// </summary>
        private LimitedWelderOperatorList _welderOperatorList = new LimitedWelderOperatorList() { MaxCount = 10 };

        #endregion Private Fields

        #region Public Classes

        /// <summary>
        /// Turns one raw weld struct into the IButtWeld fields shown in the weld list.
        /// </summary>
        public class DoczolowaWeldParser
        {
            #region Public Methods

            /// <summary>
            /// Deserializes the struct into a Zgrzew, keeps that raw record in _Weld and copies
            /// display fields from it, then returns result.
            /// </summary>
            public static object Parse(SerializableStruct data, IDateTimeParser dateTimeParser, ref dynamic result)
            {
                // Converted implicitly: the weld object gives its IButtWeld view on conversion, which
                // Mono's runtime binder offers only for an implicit one.
                IButtWeld bw = result;

                var rawwld = Zgrzew.Deserialize(data);

                bw._Weld = rawwld;
                bw.Number = rawwld.Numer;
                bw.Date = rawwld.DataWykonania;
                bw.WelderName = rawwld.NazwaZestawu;
                bw.Material = rawwld.MaterialNazwa;
                bw.Norm = rawwld.Norma;
                bw.Operator = rawwld.Operator.Name;
                bw.ConstructionSite = rawwld.Budowa.Name;
                bw.CalibrationValidity = rawwld.Kalibracja;
                // The status is narrowed to a byte; its text comes from Ocena.ToString, not from
                // ErrorDescription.
                bw.ErrorCode = (byte)rawwld.Ocena.Status;
                bw.ErrorCodeText = rawwld.Ocena.ToString();
                bw._HasError = rawwld.Ocena.HasError;
                bw.WeldBeadWidth = rawwld.ParametryWyk.B;
                bw.Angle = rawwld.Parametry.Kat;
                bw.EnvironmentTemp = rawwld.TempOtoczenia;
                bw.HotplateReqTemp = rawwld.Parametry.TempPlyty;
                bw.HotplateMinTemp = rawwld.ParametryWyk.TempPlytyMin;
                bw.HotplateMaxTemp = rawwld.ParametryWyk.TempPlytyMax;
                bw.DnI = rawwld.Parametry.Dn;
                bw.DnII = rawwld.Parametry.DnII;
                // Two-diameter welds show both values: DnI 110 and DnII 125 give "110/125". A DnII
                // of null or 0 gives "110", because a lifted comparison with null is false.
                bw.Dn = bw.DnII > 0 ? $"{bw.DnI}/{bw.DnII}" : $"{bw.DnI}";
                bw.EnI = rawwld.Parametry.e;
                bw.EnII = rawwld.Parametry.eII;
                // Wall thickness uses one decimal: 6.6 and 10 give "6.6/10.0". F1 follows the
                // current culture's decimal separator.
                bw.En = bw.EnII > 0 ? $"{bw.EnI:F1}/{bw.EnII:F1}" : $"{bw.EnI:F1}";
                bw.SdrI = rawwld.Parametry.SDR;
                bw.SdrII = rawwld.Parametry.SDRII;
                // Same pattern for SDR: 11 and 17 give "11.0/17.0". SdrII is not nullable, so only
                // a value of 0 or less gives a single entry.
                bw.SDR = bw.SdrII > 0d ? $"{bw.SdrI:F1}/{bw.SdrII:F1}" : $"{bw.SdrI:F1}";
                bw.Pmin = rawwld.ParametryWyk.Pmin;
                bw.Pf = rawwld.ParametryWyk.Pf;
                bw.PI = rawwld.ParametryWyk.PI;
                bw.PII = rawwld.ParametryWyk.PII;
                bw.PIII = rawwld.ParametryWyk.PIII;
                bw.T1 = rawwld.ParametryWyk.t1;
                bw.T2 = rawwld.ParametryWyk.t2;
                bw.T3 = rawwld.ParametryWyk.t3;
                bw.T4 = rawwld.ParametryWyk.t4;
                bw.T5 = rawwld.ParametryWyk.t5;
                bw.OutdoorConditions = rawwld.Srodowisko;
                bw.Location = rawwld.Lokalizacja;
                bw.ElementType = rawwld.TypElementu.ToString();
                return result;
            }

            #endregion Public Methods
        }

        /// <summary>
        /// Shape of a parsed butt weld. _Weld keeps the raw record, which SaveToStream writes back
        /// and from which LoadFromFileTool reads operator and site codes.
        /// </summary>
        public interface IButtWeld
        {
            #region Public Properties

            Boolean _HasError { get; set; }
            /// <summary>
            /// Surowe dane z urządzenia.
            /// </summary>
            Zgrzew _Weld { get; set; }
            int Number { get; set; }
            DateTime Date { get; set; }
            string WelderName { get; set; }
            string Material { get; set; }
            string Norm { get; set; }
            string Operator { get; set; }
            string ConstructionSite { get; set; }
            bool CalibrationValidity { get; set; }
            int ErrorCode { get; set; }
            string ErrorCodeText { get; set; }
            double WeldBeadWidth { get; set; }
            double Angle { get; set; }
            int EnvironmentTemp { get; set; }
            int HotplateAvgTemp { get; set; }
            int HotplateReqTemp { get; set; }
            int HotplateMinTemp { get; set; }
            int HotplateMaxTemp { get; set; }
            double DnI { get; set; }
            double? DnII { get; set; }
            string Dn { get; set; }
            double EnI { get; set; }
            double? EnII { get; set; }
            string En { get; set; }
            double SdrI { get; set; }
            double SdrII { get; set; }
            string SDR { get; set; }
            double Pmin { get; set; }
            double Pf { get; set; }
            double PI { get; set; }
            double PII { get; set; }
            double PIII { get; set; }
            TimeSpan T1 { get; set; }
            TimeSpan T2 { get; set; }
            TimeSpan T3 { get; set; }
            TimeSpan T4 { get; set; }
            TimeSpan T5 { get; set; }
            OutdoorConditions OutdoorConditions { get; set; }
            Location Location { get; set; }
            string ElementType { get; set; }

            #endregion Public Properties
        }

        #endregion Public Classes

        #region Private Methods

        /// <summary>
        /// Registered in the constructor. It returns DoczolowaWeldParser.Parse for
        /// SerializableStruct input and null for any other type, and does not look at brand, model
        /// or version.
        /// </summary>
        private Func<object, object, object> SelectParser(Type inputType, DeviceBrand deviceBrand,
            DeviceModel deviceModel, Version version, IDateTimeParser dateTimeParser)
        {
            if (inputType == typeof(SerializableStruct))
                return (a, b) => DoczolowaWeldParser.Parse((SerializableStruct)a, dateTimeParser, ref b);

            return null;
        }

        #endregion Private Methods

        #region Private Properties

        /// <summary>
        /// Sum of the five pending correction counters, with a null part counting as zero. Any
        /// value above zero stops ReadMeasurements and makes WriteCorrections send.
        /// </summary>
        private int CorrectionsQueue =>
            (Hotplate?.TemperatureCorrectionQueue ?? 0)
            + (InputPower?.VoltageCorrectionQueue ?? 0)
            + (Battery?.VoltageCorrectionQueue ?? 0)
            + (HydraulicActuator?.PressureCorrectionQueue ?? 0)
            + (Temperatures?.OutsideCorrectionQueue ?? 0);

        #endregion Private Properties

        #region Private Fields

        /// <summary>
        /// Set only by the parameterized constructor; its IsService value decides whether kits are
        /// uploaded.
        /// </summary>
        private AccessControl _accessControl;
        /// <summary>
        /// Resolved from the service locator in the field initializer, so it is set under either
        /// constructor.
        /// </summary>
        private BusyService _busyService = ServiceLocator.Current.GetInstance<BusyService>();
        /// <summary>
        /// Dynamic object from New.OtherSettings; its members are resolved at run time.
        /// </summary>
        private dynamic _otherSettings;
        /// <summary>
        /// Receives the process settings read from the code 55 reply.
        /// </summary>
        private SettingsProces _settingsProces = new SettingsProces();
        /// <summary>
        /// Count of welds that failed in the last ParseWelds or salvage pass.
        /// </summary>
        private int _parseErrors;

        #endregion Private Fields

        #region Private Classes

        /// <summary>
        /// Holder for the code 55 fields, one property per field id.
        /// </summary>
        private class SettingsProces
        {
            #region Internal Properties

            internal byte BudowaIDx { get; set; }
            internal byte CzasOdjazdu { get; set; }
            internal sbyte KorektaTemperatury { get; set; }
            internal byte MaterialIdx { get; set; }
            internal byte OperatorIDx { get; set; }
            internal ushort PrzetwornikPrzelicznik { get; set; }
            internal byte SDRIdx { get; set; }
            internal byte SprawnoscSilownika { get; set; }
            internal byte SrednicaIdx { get; set; }
            internal ushort TemperaturaPlyty { get; set; }
            internal byte UrzadzeniaIdx { get; set; }
            internal bool AutoWyjeciePlyty { get; set; }
            internal bool GrzeniePrzyFrezowaniu { get; set; }
            internal bool UzytTempWybranej { get; set; }

            #endregion Internal Properties
        }

        #endregion Private Classes
    }
}
