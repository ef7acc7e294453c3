/*
 * Drives a welder device over the shared Connection: each operation runs inside a SendData or
 * SendDataIfIdle callback that reads or writes Connection.Stream, decodes replies with
 * BinarySerializer into the dynamic parameter objects and raises NotifyPropertyChanged for bound
 * views. The constructor maps each DeviceAction to a method and seeds defaults. Reads and writes
 * run as fixed sequences separated by Thread.Sleep pauses. During calibration,
 * EnqueueCorrectionUpdate fills per-quantity queue counters that WriteCorrections drains,
 * ReadMeasurements waits while any is non-zero, and the stop flag keeps queued work from carrying
 * over. Texts, traceability data and firmware are streamed in chunks with a per-chunk handshake.
 */
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.View;
using Prism.Events;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LanvaVo.Resources;
using LanvaVo.Device;

namespace LanvaVo.Device
{
    public class ZERN800Device : DeviceBase, ITextDevice, IProgressAction
    {
        /// <summary>
        /// Filled by PobierzStatystyki through the object's own Deserialize; the setter raises a
        /// change only when the new object differs by Equals.
        /// </summary>
        ZEXN800Statistics statistics;
        public ZEXN800Statistics Statistics { get { return statistics; } set { if (Equals(statistics, value)) return; statistics = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// Accumulates text across ReadLog calls; nothing in this class clears it, so it grows with
        /// each read that returns field 1.
        /// </summary>
        private string logs;
        public string Logs { get { return logs; } set { if (string.Equals(logs, value, StringComparison.Ordinal)) return; logs = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// Sum of all six pending-correction counters, with a missing parameter object counting as
        /// 0. Non-zero means a correction write is outstanding, which blocks ReadMeasurements and
        /// lets WriteCorrections take its second branch. Example: one queued welding-current step
        /// plus one transformer step gives 2.
        /// </summary>
        int CorrectionsQueue { get { return (Temperatures?.OutsideCorrectionQueue ?? 0) + (Temperatures?.TransformerCorrectionQueue ?? 0) + (InputPower?.VoltageCorrectionQueue ?? 0) + (WeldingPowerSettings?.RequestedVoltageCorrectionQueue ?? 0) + (WeldingPower?.VoltageCorrectionQueue ?? 0) + (WeldingPower?.CurrentCorrectionQueue ?? 0); } }

        AccessControl _accessControl;
        /// <summary>
        /// True only while StopKalibracja runs; it rejects a second concurrent stop and makes
        /// WriteCorrections reset every queue counter to 0 instead of carrying one over.
        /// </summary>
        private bool _stopCalibrationPending;
        /// <summary>
        /// Members such as JezykIdx, Akumulator, Rp and PradZwarcia are bound dynamically, so their
        /// names are resolved only at run time and a misspelling fails only when that line
        /// executes.
        /// </summary>
        dynamic _otherSettings;

        /// <summary>
        /// Backing instances behind WelderOperatorList and ConstructionSiteList; the read methods
        /// refill these objects directly, while the write methods enumerate the public properties,
        /// which the constructor points at the same objects.
        /// </summary>
        LimitedWelderOperatorList _welderOperatorList = new LimitedWelderOperatorList() { MaxCount = 10 };
        LimitedConstructionSiteList _constructionSiteList = new LimitedConstructionSiteList() { MaxCount = 10 };

        /// <summary>
        /// Maps each model to the byte stored in field 9 of the set struct. Several models share a
        /// byte (0, 2 or 4), so the byte alone can't tell them apart and ZestawDeserialize uses it
        /// only as a fallback. A model missing from this map, such as NONE, makes the indexer in
        /// ZestawSerialize throw.
        /// </summary>
        Dictionary<DeviceModel, byte> DeviceModelAdapter;

        public ZERN800Device()
        {
            _accessControl = ServiceLocator.Current.GetInstance<AccessControl>();

            // Dispatch table run by key; every correction action, increase or decrease, only
            // enqueues work for WriteCorrections, and the brightness actions step by 10.
            Actions = new Dictionary<DeviceAction, Action>
            {
                { DeviceAction.Initialize, Initialize },
                { DeviceAction.ReadBasicParameters, PobierzUstawieniaPodstawowe },
                { DeviceAction.WriteBasicParameters, WyslijUstawieniaPodstawowe },
                { DeviceAction.WriteAdvancedParameters, WyslijUstawieniaZaawansowane },

                { DeviceAction.WriteTexts, WriteTexts },
                { DeviceAction.WriteTraceability, WriteTraceability },
                
                { DeviceAction.CalibrationStart, StartKalibracja },
                { DeviceAction.CalibrationStop, StopKalibracja },
                
                { DeviceAction.ReadLog, () =>
                    {
                        // The log and the statistics are fetched as two separate exchanges, log
                        // first.
                        ReadLog();
                        PobierzStatystyki();
                    }
                },

                { DeviceAction.WriteCorrections, WriteCorrections},
                { DeviceAction.ReadMeasurements, ReadMeasurements},

                { DeviceAction.IncreaseInputVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseInputVoltageCorrection) },
                { DeviceAction.DecreaseInputVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseInputVoltageCorrection) },

                { DeviceAction.IncreaseWeldingVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseWeldingVoltageCorrection) },
                { DeviceAction.DecreaseWeldingVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseWeldingVoltageCorrection) },
                { DeviceAction.IncreaseWeldingCurrentCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseWeldingCurrentCorrection) },
                { DeviceAction.DecreaseWeldingCurrentCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseWeldingCurrentCorrection) },

                { DeviceAction.IncreaseOutsideTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseOutsideTemperatureCorrection) },
                { DeviceAction.DecreaseOutsideTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseOutsideTemperatureCorrection) },

                { DeviceAction.IncreaseTransformerTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseTransformerTemperatureCorrection) },
                { DeviceAction.DecreaseTransformerTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseTransformerTemperatureCorrection) },
                { DeviceAction.SetRequestedWeldingVoltage, () => EnqueueCorrectionUpdate(DeviceAction.SetRequestedWeldingVoltage) },

                { DeviceAction.FirmwareUpgrade, FirmwareUpgrade },

                { DeviceAction.DecreaseDisplayBrightness, () => DisplayBrightness(-10) },
                { DeviceAction.IncreaseDisplayBrightness, () => DisplayBrightness(+10) },
            };

            _otherSettings = New.OtherSettings();

            _otherSettings.Akumulator = false;

            Cables = New.Cables();

            Cables.LengthList = new Dictionary<double, string>
            {
                { 2d, "2 m" }, { 2.5, "2,5 m" }, { 3d, "3 m" }, { 3.5, "3.5 m" }, { 4d, "4 m" }, { 4.5, "4.5 m" }, { 5d, "5 m" }, { 5.5, "5.5 m" }, { 6d, "6 m" }
            };

            // Default cable length is 3 m, one of the LengthList keys; ZestawDeserialize
            // overwrites it when the device sends field 22.
            Cables.Length = 3d;

            CalibrationDates = New.Calibration();

            CalibrationMode = new DeviceCalibrationMode { Activated = false };

            ConstructionSiteList = _constructionSiteList;

            Cooling = New.Cooling();

            Cooling.Cooling = false;


            DeviceModelAdapter = new Dictionary<DeviceModel, byte>
            {
                { DeviceModel.ZERN_800, 0},
                { DeviceModel.ZERN_2000, 2},
                { DeviceModel.ZERN_3000, 4},

                { DeviceModel.ZERN_800_LORRILIA, 0},
                { DeviceModel.ZERN_2000_LORRILIA, 2},
                { DeviceModel.ZERN_3000_LORRILIA, 4},

                { DeviceModel.ZERN_800_ZENTAVAN, 0},
                { DeviceModel.ZERN_2000_ZENTAVAN, 2},

                { DeviceModel.ZERN_800_TELROREL, 0},

                { DeviceModel.ZERN_800_OBVARA, 0},

                { DeviceModel.ZERN_800_IXNORO, 0},
            };

            DeviceType = new DeviceType
            {
                DeviceBrand = DeviceBrand.ZERN800
                , DeviceModel = DeviceModel.NONE
                , DeviceModelList = new Dictionary<DeviceModel, string>
                {
                    { DeviceModel.ZERN_800, DeviceModel.ZERN_800.GetDescription() },
                    { DeviceModel.ZERN_2000, DeviceModel.ZERN_2000.GetDescription() },
                    { DeviceModel.ZERN_3000, DeviceModel.ZERN_3000.GetDescription() },

                    { DeviceModel.ZERN_800_LORRILIA, DeviceModel.ZERN_800_LORRILIA.GetDescription() },
                    { DeviceModel.ZERN_2000_LORRILIA, DeviceModel.ZERN_2000_LORRILIA.GetDescription() },
                    { DeviceModel.ZERN_3000_LORRILIA, DeviceModel.ZERN_3000_LORRILIA.GetDescription() },

                    { DeviceModel.ZERN_800_ZENTAVAN, DeviceModel.ZERN_800_ZENTAVAN.GetDescription() },
                    { DeviceModel.ZERN_2000_ZENTAVAN, DeviceModel.ZERN_2000_ZENTAVAN.GetDescription() },

                    { DeviceModel.ZERN_800_TELROREL, DeviceModel.ZERN_800_TELROREL.GetDescription() },

                    { DeviceModel.ZERN_800_OBVARA, DeviceModel.ZERN_800_OBVARA.GetDescription() },

                    { DeviceModel.ZERN_800_IXNORO, DeviceModel.ZERN_800_IXNORO.GetDescription() },
                }
            };

            // Attached after DeviceType is built, so the initial NONE model set in the initializer
            // doesn't reach DeviceTypeChanged; later model changes do.
            DeviceType.PropertyChanged += DeviceTypeChanged;

            Display = New.Display();
            
            // Maps status codes 0 to 2 to localized text; any other code has no entry.
            ErrorDescription = new Dictionary<int, string>
            {
                {0, Lang.MARK_OK }, { 1, Lang.MARK_BREAK_T1}, {2, Lang.MARK_BREAK_T2 }
            };

            InputPower = New.InputPower();

            InputPower.Voltage = 0;

            InputPower.VoltageCorrectionQueue = 0;

            InputPower.Frequency = 0;

            Protection = New.Protection();

            Protection.CanConfigure = true;

            Protection.PinCodeOption = false;

            Protection.PinCodeOnOff = false;

            RecordWelding = new RecordWelding();

            // Two serial-number format patterns are supplied; field 18 from the device can replace
            // the active Format.
            SerialNumber = new WelderSerialNumber(new List<String> { "{NF}/{RP:2}", "{NF:4}/{RP:4}" });

            SoftwareVersion = new Version();

            Statistics = new ZEXN800Statistics();

            Temperatures = New.Temperatures();

            Temperatures.Outside = 0d;

            // Default corrections; the device's fields 21 and 24 replace these values when
            // present.
            Temperatures.OutsideCorrection = 49;

            Temperatures.OutsideCorrectionIncrement = -1;

            Temperatures.OutsideCorrectionQueue = 0;

            Temperatures.Transformer = 0d;

            Temperatures.TransformerCorrection = 49;

            Temperatures.TransformerCorrectionIncrement = -1;

            Temperatures.TransformerCorrectionQueue = 0;

            // Resolved once here; WriteTraceability reads its Manufacturers on every call.
            TraceabilityDataBase = ServiceLocator.Current.GetInstance<ITraceabilityDataBase>();

            WelderMemory = New.WelderMemory();

            WelderMemory.Free = 0;

            // WelderFlash is created only for admin sessions; for other users this constructor
            // does not assign it.
            if (AccessControl.Current.IsAdmin)
            {
                WelderFlash = New.WelderFlash();

                WelderFlash.DownloadFlash = true;

                WelderFlash.UploadFlash = true;
            }

            WelderOwner = New.WelderOwner();

            WelderOwner.Name1 = string.Empty;

            WelderOwner.Name2 = string.Empty;

            WelderOwner.Address1 = string.Empty;

            WelderOperatorList = _welderOperatorList;

            WeldingPower = New.WeldingPower();

            // WeldingPower, WeldingPowerLimits and WeldingPowerSettings all refer to one object,
            // so the RequestedVoltage set through the settings view is exactly what the
            // calibration messages read as WeldingPower.RequestedVoltage, and the limits from
            // ZestawDeserialize live on it as well.
            WeldingPowerLimits = WeldingPower;

            WeldingPowerSettings = WeldingPower;

            // Default requested voltage 40; the calibration messages send it in tenths, 400.
            WeldingPowerSettings.RequestedVoltage = 40;

            WeldingPowerSettings.RequestedVoltageCorrectionQueue = 0;

            WeldingPower.Voltage = 0;

            WeldingPower.VoltageCorrectionQueue = 0;

            WeldingPower.Current = 0;

            WeldingPower.CurrentCorrectionQueue = 0;

            WeldingPower.Resistance = 0;

            WeldingPower.Power = 0;
        }

        /// <summary>
        /// Steps brightness by ±10 and wraps within 50..100: from 100, +10 gives 110, which becomes
        /// 50; from 50, −10 gives 40, which becomes 100. The explicit notification is needed
        /// because only a member of Display changed, not the Display property itself.
        /// </summary>
        private void DisplayBrightness(Int32 step)
        {
            Display.Brightness = (byte)(Display.Brightness + step);
            if (Display.Brightness < 50) Display.Brightness = 100;
            if (Display.Brightness > 100) Display.Brightness = 50;
            NotifyPropertyChanged("Display");
        }

        /// <summary>
        /// Only counts requests: the direction of a step is not stored, so increase and decrease of
        /// one quantity bump the same counter, and WriteCorrections later sends whatever the
        /// correction properties hold at that moment.
        /// </summary>
        void EnqueueCorrectionUpdate(DeviceAction deviceAction)
        {
            switch (deviceAction)
            {
                case DeviceAction.IncreaseInputVoltageCorrection:
                case DeviceAction.DecreaseInputVoltageCorrection:
                    InputPower.VoltageCorrectionQueue++;
                    NotifyPropertyChanged("InputPower");
                    break;
                case DeviceAction.IncreaseWeldingVoltageCorrection:
                case DeviceAction.DecreaseWeldingVoltageCorrection:
                    WeldingPower.VoltageCorrectionQueue++;
                    NotifyPropertyChanged("WeldingPower");
                    break;
                case DeviceAction.IncreaseWeldingCurrentCorrection:
                case DeviceAction.DecreaseWeldingCurrentCorrection:
                    WeldingPower.CurrentCorrectionQueue++;
                    NotifyPropertyChanged("WeldingPower");
                    break;
                case DeviceAction.IncreaseOutsideTemperatureCorrection:
                case DeviceAction.DecreaseOutsideTemperatureCorrection:
                    Temperatures.OutsideCorrectionQueue++;
                    NotifyPropertyChanged("Temperatures");
                    break;
                case DeviceAction.IncreaseTransformerTemperatureCorrection:
                case DeviceAction.DecreaseTransformerTemperatureCorrection:
                    Temperatures.TransformerCorrectionQueue++;
                    NotifyPropertyChanged("Temperatures");
                    break;
                // Requested-voltage changes are queued only in calibration mode; outside it this
                // action does nothing.
                case DeviceAction.SetRequestedWeldingVoltage:
                    if (CalibrationMode.Activated)
                    {
                        WeldingPowerSettings.RequestedVoltageCorrectionQueue++;
                        NotifyPropertyChanged("WeldingPowerSettings");
                    }
                    break;
            }
        }

        /// <summary>
        /// Polls live values and free memory only when CorrectionsQueue is 0; while any correction
        /// is queued the poll is skipped entirely.
        /// </summary>
        private void ReadMeasurements()
        {
            if (CorrectionsQueue == 0)
            {
                PobierzAktualneParametry();
                PobierzPamiecRAM();
            }
        }

        /// <summary>
        /// Handles one item per call, requested voltage first; while it is pending the other
        /// counters wait for the next call. After sending, each counter is pre-decremented and
        /// collapsed to at most 1, or to 0 when calibration is off or stopping. Example with
        /// calibration active: 3 → 2 &gt; 0 → 1; 1 → 0 → 0; 0 → −1 → 0. A burst of clicks therefore
        /// costs at most two writes.
        /// </summary>
        void WriteCorrections()
        {
            var newQueueState = CalibrationMode.Activated && !_stopCalibrationPending;

            if (WeldingPowerSettings.RequestedVoltageCorrectionQueue > 0)
            {
                // If calibration ended between enqueue and now, the counter is still consumed but
                // no message is sent.
                if (CalibrationMode.Activated)
                    UstawNapiecieKalibracji();

                WeldingPowerSettings.RequestedVoltageCorrectionQueue = 
                    (--WeldingPowerSettings.RequestedVoltageCorrectionQueue > 0 && newQueueState ? 1 : 0);

                NotifyPropertyChanged("WeldingPowerSettings");
            }
            else if (CorrectionsQueue > 0)
            {
                // One message carries all five corrections, so every counter is consumed together,
                // including those already at 0.
                UstawKorektyKalibracji();
                
                Temperatures.TransformerCorrectionQueue = 
                    (--Temperatures.TransformerCorrectionQueue > 0 && newQueueState ? 1 : 0);
                
                Temperatures.OutsideCorrectionQueue = 
                    (--Temperatures.OutsideCorrectionQueue > 0 && newQueueState ? 1 : 0);
                
                InputPower.VoltageCorrectionQueue = 
                    (--InputPower.VoltageCorrectionQueue > 0 && newQueueState ? 1 : 0);
                
                WeldingPower.VoltageCorrectionQueue = 
                    (--WeldingPower.VoltageCorrectionQueue > 0 && newQueueState ? 1 : 0);
                
                WeldingPower.CurrentCorrectionQueue = 
                    (--WeldingPower.CurrentCorrectionQueue > 0 && newQueueState ? 1 : 0);

                NotifyPropertyChanged("Temperatures");
                NotifyPropertyChanged("InputPower");
                NotifyPropertyChanged("WeldingPower");
            }
        }

        /// <summary>
        /// Recomputes RecordWelding.Enabled from the enum name of the newly selected model whenever
        /// DeviceModel changes.
        /// </summary>
        void DeviceTypeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DeviceModel"))
            {
                RecordWelding.Enabled = DeviceType.DeviceModel.ToString().StartsWith("ZEEN");
            }
        }

        public virtual void PobierzPamiecRAM()
        {
            // Reads a single UInt16 reply into WelderMemory.Free; the member change needs the
            // explicit notification that follows.
            Connection.SendDataIfIdle(() =>
            {
                WelderMemory.Free = Connection.Stream.ReadUint16();
                NotifyPropertyChanged("WelderMemory");
            },200);
        }

        /// <summary>
        /// Decodes the live-measurement struct: ids 1 and 3 temperatures, 4 input voltage, 5
        /// frequency, 6 and 7 welding voltage and current, rounded to one decimal. Id 9,
        /// resistance, is optional and becomes null when absent. Power is the product of the
        /// already-rounded values, rounded to a whole number: 39.6 × 2.5 = 99.
        /// </summary>
        public virtual void PobierzAktualneParametry()
        {
            Connection.SendDataIfIdle(() =>
            {
                var serialized = BinarySerializer.Deserialize(Connection.Stream);


                Temperatures.Outside = Math.Round(serialized.GetData<double>(1),1);
                Temperatures.Transformer = Math.Round(serialized.GetData<double>(3), 1);
                InputPower.Voltage = serialized.GetData<UInt16>(4);
                InputPower.Frequency = (double)serialized.GetData<Byte>(5);

                WeldingPower.Voltage = Math.Round(serialized.GetData<double>(6),1);
                WeldingPower.Current = Math.Round(serialized.GetData<double>(7), 1);
                WeldingPower.Power = Math.Round(WeldingPower.Voltage * WeldingPower.Current);
                WeldingPower.Resistance = serialized.ExistsID(9) ? Math.Round(serialized.GetData<double>(9), 1) : (double?)null;

                NotifyPropertyChanged("Temperatures");
                NotifyPropertyChanged("InputPower");
                NotifyPropertyChanged("WeldingPower");
            }, 205);
        }

        /// <summary>
        /// Reads the global settings struct and hands it to SettingsGlobalDeserialize; first step
        /// of the basic read sequence.
        /// </summary>
        public virtual void PobierzUstawieniaGlobalne()
        {
            Connection.SendData(() =>
            {
                var ser = BinarySerializer.Deserialize(Connection.Stream);

                SettingsGlobalDeserialize(ser);
            }, 50);
        }

        /// <summary>
        /// Mirror of SettingsGlobalSerialize with the same field ids. Field 5 holds three bytes for
        /// major, minor and build. Field 9 is stored inverted relative to PinCodeOption on both
        /// read and write.
        /// </summary>
        void SettingsGlobalDeserialize(SerializableStruct data)
        {
            SoftwareVersion = new Version(data.GetData<Byte[]>(5)[0], data.GetData<Byte[]>(5)[1], data.GetData<Byte[]>(5)[2]);

            Protection.PinCodeOption = !data.GetData<Boolean>(9);
            Protection.PinCodeOnOff = data.GetData<Boolean>(2);

            Display.Brightness = data.GetData<Byte>(3);
            // A brightness outside 50..100 or not a multiple of 10 is replaced with 70, so the ±10
            // cycle of DisplayBrightness always lands on valid steps: 75 and 40 both become 70.
            if ((Display.Brightness < 50 || Display.Brightness > 100) || Display.Brightness % 10 != 0) Display.Brightness = 70;

            _otherSettings.JezykIdx = data.GetData<Byte>(1);
            _otherSettings.Podswietlenie = data.GetData<Boolean>(10);
            _otherSettings.TraceabilityEnabled = data.GetData<Boolean>(11);
        }

        /// <summary>
        /// Field 8 carries DeviceType.DeviceBrand; field 5 sends the version back, each component
        /// cast to a byte.
        /// </summary>
        void SettingsGlobalSerialize(BinarySerializer ser, byte id = 0)
        {
            ser.WriteBeginStruct(id);
            ser.WriteDataU8(1, (byte)_otherSettings.JezykIdx);
            ser.WriteDataBool(2, Protection.PinCodeOnOff);
            ser.WriteDataU8(3, Display.Brightness);
            ser.WriteDataU8Array(5, new byte[] { (byte)SoftwareVersion.Major, (byte)SoftwareVersion.Minor, (byte)SoftwareVersion.Build });
            ser.WriteDataU8(8, (byte)DeviceType.DeviceBrand);
            ser.WriteDataBool(9, !Protection.PinCodeOption);
            ser.WriteDataBool(10, _otherSettings.Podswietlenie);
            ser.WriteDataBool(11, _otherSettings.TraceabilityEnabled);

            ser.WriteEndData();
        }

        /// <summary>
        /// Sends one byte and consumes one reply byte; StartKalibracja and StopKalibracja call it
        /// with 123 and 0 around calibration.
        /// </summary>
        public void PrzelaczOkno(byte id)
        {
            Connection.SendData(() =>
            {
                Connection.Stream.WriteByte(id);
                Connection.Stream.ReadByte();
            },5);
        }

        /// <summary>
        /// Reads the set struct; ZestawDeserialize reads fields 1–9, 11 and 12 unconditionally and
        /// treats 16 and above as optional.
        /// </summary>
        public virtual void PobierzWybranyZestaw()
        {
            Connection.SendData(() =>
            {
                var ser = BinarySerializer.Deserialize(Connection.Stream);
                ZestawDeserialize(ser);
            },59);
        }
        private void ZestawDeserialize(SerializableStruct data)
        {
            SerialNumber.Number = data.GetData<UInt16>(2);

            // Dates arrive as nested structs converted with Cast<DateTime>.
            CalibrationDates.Date = data.GetData<SerializableStruct>(3).Cast<DateTime>();
            CalibrationDates.ValidityDate = data.GetData<SerializableStruct>(4).Cast<DateTime>();
            ((WelderSerialNumber)SerialNumber).ManufactureDate = data.GetData<SerializableStruct>(5).Cast<DateTime>();

            WeldingPower.VoltageCorrection = data.GetData<sbyte>(6);
            WeldingPower.CurrentCorrection = data.GetData<sbyte>(7);

            _otherSettings.PradZwarcia = data.GetData<UInt16>(8);

            // The model is matched first by the name in field 1 against the description list; only
            // when that result's key is NONE does the byte in field 9 decide, through
            // DeviceModelAdapter, taking the first enumerated model with that byte, so byte 2
            // picks whichever byte-2 model comes first.
            byte devModel = data.GetData<byte>(9);
            string devName = data.GetData<string>(1);

            var search1 = DeviceType.DeviceModelList.FirstOrDefault(x => x.Value == devName);
            DeviceType.DeviceModel = (search1.Key != DeviceModel.NONE) ? search1.Key : DeviceModelAdapter.FirstOrDefault(x => x.Value == devModel).Key;

            RecordWelding.Traceability = data.GetData<Boolean>(11);
            RecordWelding.Location = data.GetData<Boolean>(12);

            if (data.ExistsID(16))
            {
                InputPower.VoltageCorrection = data.GetData<sbyte>(16);
            }

            if (data.ExistsID(17))
            {
                Cooling.Cooling = data.GetData<Boolean>(17);
            }

            if (data.ExistsID(18))
            {
                SerialNumber.Format = data.GetData<string>(18);
            }

            if (data.ExistsID(19))
            {
                _otherSettings.Akumulator = data.GetData<Boolean>(19);
            }

            if (data.ExistsID(21))
            {
                Temperatures.OutsideCorrection = data.GetData<byte>(21);
            }

            if (data.ExistsID(22))
            {
                // Cable length travels in tenths of a metre: byte 35 becomes 3.5 m;
                // ZestawSerialize multiplies by 10 on the way back.
                Cables.Length = data.GetData<byte>(22) / 10d;
            }

            if (data.ExistsID(23))
            {
                // Struct 23 mixes doubles at ids 1 and 2 with byte limits: 3 max current, 4 max
                // voltage, 5 min voltage, the same ids the serializer uses.
                var range = data.GetData<SerializableStruct>(23);

                _otherSettings.Rp = range.GetData<double>(1);
                _otherSettings.KorektaSieci = range.GetData<double>(2);

                WeldingPowerLimits.MinVoltage = range.GetData<Byte>(5);
                WeldingPowerLimits.MaxVoltage = range.GetData<Byte>(4);
                WeldingPowerLimits.MaxCurrent = range.GetData<Byte>(3);
            }

            if (data.ExistsID(24))
            {
                Temperatures.TransformerCorrection = data.GetData<Byte>(24);
            }

            if (data.ExistsID(26))
            {
                // VerifyWeldFitting, WelderManufacturer and WeldingModes are created only when
                // their field arrives, and ZestawSerialize writes those sections only when the
                // object exists, so a device that never reports them never receives them.
                VerifyWeldFitting = New.VerifyWeldFitting();
                VerifyWeldFitting.VerifyWeldFitting = data.GetData<bool>(26);
            }

            if (data.ExistsID(27))
            {
                var sect = data.GetData<SerializableStruct>(27);

                Temperatures.OutsideRange = new MinMax<Int16>
                {
                    Min = sect.GetData<Int16>(1)
                    ,
                    Max = sect.GetData<Int16>(2)
                };
            }

            if (data.ExistsID(28))
            {
                var sect = data.GetData<SerializableStruct>(28);

                WelderManufacturer = New.Manufacturer();
                WelderManufacturer.Name1 = sect.GetData<string>(1);
                WelderManufacturer.Name2 = sect.GetData<string>(2);
                WelderManufacturer.Address1 = sect.GetData<string>(3);
            }

            if (data.ExistsID(29))
            {
                var sect = data.GetData<SerializableStruct>(29);
                var modesSect = sect.GetData<SerializableStruct>(1);

                WeldingModes = New.WeldingModes();
                WeldingModes.Manually = modesSect.GetData<Boolean>(1);
                WeldingModes.Scanner = modesSect.GetData<Boolean>(2);
                WeldingModes.Barcode = modesSect.GetData<Boolean>(3);

                WelderOperatorList.OperatorSelection = sect.GetData<Boolean>(2);
                ConstructionSiteList.ConstructionSiteSelection = sect.GetData<Boolean>(3);

                WeldingModes.AsPrevious = modesSect.GetData<Boolean>(4);
                
                CalibrationDates.WeldAfterCalibration = sect.GetData<Boolean>(4);
                
                // WelderDate must already be non-null when field 29 arrives, since it is written
                // to here without being created.
                WelderDate.CanEditDate = sect.GetData<Boolean>(5);
                WelderDate.CanEditTime = sect.GetData<Boolean>(6);
            }

            if (data.ExistsID(30))
            {
                var sect = data.GetData<SerializableStruct>(30);
                // Field 30 gives the supply system and the allowed voltage and frequency ranges;
                // ZestawSerialize sends it back only when all three are set.
                InputPower.System = (PowerSystem)sect.GetData<byte>(1);
                InputPower.VoltageRange = new MinMax<UInt16>
                {
                    Min = sect.GetData<UInt16>(2)
                    ,
                    Max = sect.GetData<UInt16>(3)
                };
                InputPower.FrequencyRange = new MinMax<byte>
                {
                    Min = sect.GetData<byte>(4)
                    ,
                    Max = sect.GetData<byte>(5)
                };
            }
        }

        /// <summary>
        /// Writes the set struct in the id layout ZestawDeserialize reads, pausing 100 ms between
        /// groups: six unconditional pauses plus one per optional section present, so 0.6 to 1.1 s
        /// in all. Sections 26–30 appear only when their objects exist. DeviceType.DeviceModel must
        /// be a key of DeviceModelAdapter or the lookup throws.
        /// </summary>
        private void ZestawSerialize(BinarySerializer ser, byte id = 0)
        {
            const int delay = 100;

            ser.WriteBeginStruct(id);

            // Field 1 is written from Name, while ZestawDeserialize reads the same field as the
            // model name.
            ser.WriteDataStringACSII(1, Name);

            Thread.Sleep(delay);

            ser.WriteDataU16(2, (UInt16)SerialNumber.Number);

            CalibrationDates.Date.Serialize(ser, 3);
            CalibrationDates.ValidityDate.Serialize(ser, 4);
            ((WelderSerialNumber)SerialNumber).ManufactureDate.Serialize(ser, 5);

            Thread.Sleep(delay);

            ser.WriteDataS8(6, (sbyte)WeldingPower.VoltageCorrection);
            ser.WriteDataS8(7, (sbyte)WeldingPower.CurrentCorrection);
            ser.WriteDataU16(8, _otherSettings.PradZwarcia);

            var devModel = DeviceModelAdapter[DeviceType.DeviceModel];
            ser.WriteDataU8(9, devModel);

            // Field 10 is written here but not read back by ZestawDeserialize.
            ser.WriteDataBool(10, RecordWelding.Enabled);
            ser.WriteDataBool(11, RecordWelding.Traceability);
            ser.WriteDataBool(12, RecordWelding.Location);
            
            ser.WriteDataS8(16, (sbyte)InputPower.VoltageCorrection);
            ser.WriteDataBool(17, Cooling.Cooling);

            Thread.Sleep(delay);

            ser.WriteDataStringACSII(18, SerialNumber.Format);

            Thread.Sleep(delay);

            ser.WriteDataBool(19, _otherSettings.Akumulator);

            ser.WriteDataU8(21, (byte)Temperatures.OutsideCorrection);
            // 2.5 m becomes 25; every LengthList key is a whole number of tenths, so the cast
            // loses nothing for those values.
            ser.WriteDataU8(22, (byte)(Cables.Length * 10d));

            Thread.Sleep(delay);

            ser.WriteBeginStruct(23);
            ser.WriteDataDouble(1, _otherSettings.Rp);
            ser.WriteDataDouble(2, _otherSettings.KorektaSieci);
            ser.WriteDataU8(3, WeldingPowerLimits.MaxCurrent);
            ser.WriteDataU8(4, WeldingPowerLimits.MaxVoltage);
            ser.WriteDataU8(5, WeldingPowerLimits.MinVoltage);
            ser.WriteEndData();
            

            ser.WriteDataU8(24, (byte)Temperatures.TransformerCorrection);

            Thread.Sleep(delay);

            if (VerifyWeldFitting != null)
            {
                ser.WriteDataBool(26, VerifyWeldFitting.VerifyWeldFitting == true ? true : false);
                Thread.Sleep(delay);
            }

            if (Temperatures.OutsideRange != null)
            {
                ser.WriteBeginStruct(27);
                ser.WriteData(1, Temperatures.OutsideRange.Min);
                ser.WriteData(2, Temperatures.OutsideRange.Max);
                ser.WriteEndData();

                Thread.Sleep(delay);
            }

            if (WelderManufacturer != null)
            {
                ser.WriteBeginStruct(28);
                // Null or empty strings are sent as a single space, the same rule
                // WlascicielSerialize applies.
                ser.WriteDataStringUNICODE(1,
                    string.IsNullOrEmpty(WelderManufacturer.Name1)
                        ? " "
                        : WelderManufacturer.Name1);
                ser.WriteDataStringUNICODE(2,
                    string.IsNullOrEmpty(WelderManufacturer.Name2)
                        ? " "
                        : WelderManufacturer.Name2);
                ser.WriteDataStringUNICODE(3,
                    string.IsNullOrEmpty(WelderManufacturer.Address1)
                        ? " "
                        : WelderManufacturer.Address1);
                ser.WriteEndData();

                Thread.Sleep(delay);
            }

            if (WeldingModes != null)
            {
                ser.WriteBeginStruct(29);

                ser.WriteBeginStruct(1);
                ser.WriteDataBool(1, WeldingModes.Manually);
                ser.WriteDataBool(2, WeldingModes.Scanner);
                ser.WriteDataBool(3, WeldingModes.Barcode);
                ser.WriteDataBool(4, WeldingModes.AsPrevious);
                ser.WriteEndData();

                // Unset nullable flags are sent as false.
                ser.WriteDataBool(2, WelderOperatorList.OperatorSelection ?? default(Boolean));
                ser.WriteDataBool(3, ConstructionSiteList.ConstructionSiteSelection ?? default(Boolean));

                ser.WriteDataBool(4, CalibrationDates.WeldAfterCalibration ?? default(Boolean));
                
                ser.WriteDataBool(5, WelderDate.CanEditDate ?? default(Boolean));
                ser.WriteDataBool(6, WelderDate.CanEditTime ?? default(Boolean));

                ser.WriteEndData();
                Thread.Sleep(delay);
            }

            if (InputPower.System != null && InputPower.VoltageRange != null && InputPower.FrequencyRange != null)
            {
                ser.WriteBeginStruct(30);
                ser.WriteData(1, (byte)InputPower.System);
                ser.WriteData(2, InputPower.VoltageRange.Min);
                ser.WriteData(3, InputPower.VoltageRange.Max);
                ser.WriteData(4, InputPower.FrequencyRange.Min);
                ser.WriteData(5, InputPower.FrequencyRange.Max);
                ser.WriteEndData();
                Thread.Sleep(delay);
            }

            ser.WriteEndData();
        }

        /// <summary>
        /// Parameters of one weld: Deserialize and Serialize use matching ids, with heating time in
        /// seconds and cooling time in minutes; id 8 is absent from both.
        /// </summary>
        public struct ParametryZgrzewania
        {
            public static ParametryZgrzewania Deserialize(SerializableStruct ser)
            {
                var odp = new ParametryZgrzewania();

                // A null struct yields the default value: zero numbers, null strings and zero enum
                // values.
                if (ser == null) return odp;

                odp.Ksztaltka = (RodzajKsztaltki)ser.GetData<Byte>(1);
                odp.ProducentKod = ser.GetData<string>(2);
                odp.CzasGrzania = TimeSpan.FromSeconds(ser.GetData<UInt16>(3));
                odp.CzasStudzenia = TimeSpan.FromMinutes(ser.GetData<UInt16>(4));
                odp.SrednicaI = ser.GetData<UInt16>(5);
                odp.SrednicaII = ser.GetData<UInt16>(6);
                odp.Napiecie = ser.GetData<Double>(7);
                odp.MaterialNazwa = ser.GetData<String>(9);
                odp.KorektaPlus = ser.GetData<Byte>(10);
                odp.KorektaMinus = ser.GetData<Byte>(11);
                odp.Wprowadzanie = (TypWprowadzania)ser.GetData<Byte>(12);
                odp.Norma = ser.GetData<String>(13);
                odp.CzasGrzaniaBase = ser.GetData<UInt16>(14);
                odp.UzytoCentrator = ser.GetData<Boolean>(15);

                return odp;
            }

            public RodzajKsztaltki Ksztaltka { get; set; }

            public string ProducentKod { get; set; }

            public TimeSpan CzasGrzania { get; set; }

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

            public void Serialize(BinarySerializer ser, byte id = 0)
            {
                ser.WriteBeginStruct(id);
                ser.WriteDataU8(1, (byte)Ksztaltka);
                ser.WriteDataStringACSII(2, ProducentKod);
                // Times go out as whole units, truncated by the cast: 90.7 s becomes 90.
                ser.WriteDataU16(3, (UInt16)(CzasGrzania.TotalSeconds));
                ser.WriteDataU16(4, (UInt16)(CzasStudzenia.TotalMinutes));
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
        /// Measured conditions of one weld, with both times in seconds. Field 10 is optional on
        /// read and then stays false, while Serialize always writes it.
        /// </summary>
        public struct ParametryZgrzewaniaWyk
        {
            public static ParametryZgrzewaniaWyk Deserialize(SerializableStruct ser)
            {
                var odp = new ParametryZgrzewaniaWyk();

                if (ser == null) return odp;

                odp.TempZewnetrzna = ser.GetData<Double>(1);
                odp.TempWewnetrzna = ser.GetData<Double>(2);
                odp.TempTransformatora = ser.GetData<Double>(3);
                odp.NapiecieSieci = ser.GetData<UInt16>(4);
                odp.CzestotliwoscSieci = ser.GetData<UInt16>(5);
                odp.PradZgrzewania = ser.GetData<Double>(6);
                odp.NapiecieZgrzewania = ser.GetData<Double>(7);
                odp.CzasGrzania = TimeSpan.FromSeconds(ser.GetData<UInt16>(8));
                odp.CzasStudzenia = TimeSpan.FromSeconds(ser.GetData<UInt16>(9));
                if (ser.ExistsID(10))
                {
                    odp.WizualnaOcenaZgrzewu = ser.GetData<Boolean>(10);
                }

                return odp;
            }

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
                ser.WriteData(9, (UInt16)CzasStudzenia.TotalSeconds);
                ser.WriteData(10, WizualnaOcenaZgrzewu);
                ser.WriteEndData();
            }
        }

        /// <summary>
        /// Numeric values match the byte at id 12 of ParametryZgrzewania.
        /// </summary>
        public enum TypWprowadzania : int
        {
            Manualnie = 0, Barkod_Skaner = 1, Barkod_Recznie = 2, JakOstatnio = 3
        }

        public enum SupplyType : byte
        {
            Mains = 0, Generator = 1
        }

        /// <summary>
        /// Field 10 of the reply is optional; only when present is WeldingVoltageChangeSpeed
        /// attached (again the shared WeldingPower object) and its speed and choice list filled,
        /// which is what allows SendVoltageControlSpeed to send anything.
        /// </summary>
        private void ReadVoltageControlSpeed()
        {
            Connection.SendData(() =>
            {
                var ser = BinarySerializer.Deserialize(Connection.Stream);
                if (ser.ExistsID(10))
                {
                    WeldingVoltageChangeSpeed = WeldingPower;
                    WeldingVoltageChangeSpeed.Speed = ser.GetData<Byte>(10);
                    WeldingVoltageChangeSpeed.SpeedList = VoltageChangeSpeed.SpeedList;
                }
            },70);
        }

        private void SendVoltageControlSpeed()
        {
            // Skipped entirely when the device never reported a speed.
            if (WeldingVoltageChangeSpeed != null)
            {
                Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                ser.WriteBeginStruct(1);
                ser.WriteData(10, (byte)WeldingVoltageChangeSpeed.Speed);
                ser.WriteEndData();
            },71);
            }
        }

        /// <summary>
        /// Basic read sequence: global settings, owner, operators, sites, set, then voltage speed,
        /// each followed by 100 ms, so at least 0.6 s of waiting. Initialize and the
        /// ReadBasicParameters action both run it.
        /// </summary>
        public virtual void PobierzUstawieniaPodstawowe()
        {
            PobierzUstawieniaGlobalne();

            System.Threading.Thread.Sleep(100);

            PobierzWlasciciel();

            System.Threading.Thread.Sleep(100);

            PobierzOperatorzy();

            System.Threading.Thread.Sleep(100);

            PobierzBudowy();

            System.Threading.Thread.Sleep(100);

            PobierzWybranyZestaw();

            System.Threading.Thread.Sleep(100);

            ReadVoltageControlSpeed();

            System.Threading.Thread.Sleep(100);
        }

        void PobierzBudowy()
        {
            // Rebuilds the site list from each element of the reply's Data. AutoFillEmptyList is
            // false during the clear and refill and set back to true afterwards; if a decode
            // throws midway it stays false.
            Connection.SendData(() =>
            {
                _constructionSiteList.AutoFillEmptyList = false;
                _constructionSiteList.Clear();

                var ds = BinarySerializer.Deserialize(Connection.Stream);

                foreach (var data in ds.Data)
                {
                    var site = new ConstructionSite();
                    site.Deserialize(data.Cast<SerializableStruct>());

                    _constructionSiteList.Add(site);
                }

                _constructionSiteList.AutoFillEmptyList = true;
            },36);
        }

        void PobierzOperatorzy()
        {
            // Same clear-and-refill pattern as PobierzBudowy, applied to the operator list.
            Connection.SendData(() => {
                _welderOperatorList.AutoFillEmptyList = false;
                _welderOperatorList.Clear();

                var ds = BinarySerializer.Deserialize(Connection.Stream);

                foreach (var data in ds.Data)
                {
                    var welder = new WelderOperator();
                    welder.Deserialize(data.Cast<SerializableStruct>());

                    _welderOperatorList.Add(welder);
                }

                _welderOperatorList.AutoFillEmptyList = true;
            },31);
        }

        void PobierzWlasciciel()
        {
            // Reads the owner names and address into WelderOwner through WlascicielDeserialize.
            Connection.SendData(() => {
                var ser = BinarySerializer.Deserialize(Connection.Stream);
                WlascicielDeserialize(ser);
            }
            ,21);
        }

        public void ReadLog()
        {
            // Appends field 1 of the reply to Logs when present; with a null Connection nothing is
            // read.
            Connection?.SendData(() =>
            {
                var ser = BinarySerializer.Deserialize(Connection.Stream);
                if (ser.ExistsID(1))
                {
                    Logs += ser.GetData<string>(1);
                    NotifyPropertyChanged("Logs");
                }
            }, 250);
        }

        public void PobierzStatystyki()
        {
            Connection.SendData(() => 
            {
                var ser = BinarySerializer.Deserialize(Connection.Stream);
                // An empty reply leaves the previous statistics untouched.
                if (ser.Data.Count > 0)
                {
                    Statistics.Deserialize(ser);
                    NotifyPropertyChanged("Statistics");
                }
            }, 211);
        }

        /// <summary>
        /// Basic write sequence: owner, operators, then sites, each followed by 250 ms, then marks
        /// the device Initialized.
        /// </summary>
        public virtual void WyslijUstawieniaPodstawowe()
        {
            WyslijWlasciciel();

            System.Threading.Thread.Sleep(250);

            WyslijOperatorzy();

            System.Threading.Thread.Sleep(250);

            WyslijBudowy();

            System.Threading.Thread.Sleep(250);

            Initialized = true;
        }

        void WyslijBudowy()
        {
            Connection.SendData(() =>
            {
                // Sends the entry count as one byte, then before each entry reads a device byte
                // and sends the entry only if it is 1; any other reply skips that entry. Each sent
                // entry is followed by a 100 ms pause.
                Connection.Stream.WriteByte((byte)ConstructionSiteList.Count);

                var ser = new BinarySerializer(Connection.Stream);

                foreach (var s in ConstructionSiteList)
                {
                    if (Connection.Stream.ReadByte() == 1)
                    {
                        ((ConstructionSite)s).Serialize(ser, 0, 50);

                        Thread.Sleep(100);
                    }
                }
            }, 35);
        }

        void WyslijOperatorzy()
        {
            Connection.SendData(() =>
            {
                // Same count-then-handshake exchange as WyslijBudowy, for operators.
                Connection.Stream.WriteByte((byte)WelderOperatorList.Count);

                var ser = new BinarySerializer(Connection.Stream);

                foreach (var o in WelderOperatorList)
                {
                    if (Connection.Stream.ReadByte() == 1)
                    {
                        ((WelderOperator)o).Serialize(ser, 0, 50);

                        Thread.Sleep(100);
                    }
                }
            }, 30);
        }

        void WyslijWlasciciel()
        {
            Connection.SendData(() =>
            {
                // The owner struct is written with root id 1.
                var ser = new BinarySerializer(Connection.Stream);
                WlascicielSerialize(ser, 1);
            }, 20);
        }

        void WyslijDate()
        {
            Connection.SendData(() =>
            {
                // Five raw bytes: year as its offset from 2000, month, day, hour and minute;
                // seconds are not sent, and only years 2000 to 2255 fit the byte.
                byte[] wyslij = new byte[] { (byte)(WelderDate.Year - 2000), (byte)(WelderDate.Month), (byte)(WelderDate.Day), (byte)(WelderDate.Hour), (byte)(WelderDate.Minute) };
                Connection.Stream.Write(wyslij, 0/*StartIndex*/, 5);
            }, 10);
        }

        /// <summary>
        /// Advanced write sequence: date, global settings, voltage speed, then the set, each
        /// followed by 250 ms, then marks the device Initialized.
        /// </summary>
        public void WyslijUstawieniaZaawansowane()
        {
            WyslijDate();

            Thread.Sleep(250);

            WyslijParametryGlobalne();

            Thread.Sleep(250);

            SendVoltageControlSpeed();

            Thread.Sleep(250);

            WyslijZestaw();

            Thread.Sleep(250);

            Initialized = true;
        }

        void WyslijZestaw()
        {
            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                ZestawSerialize(ser);
                // One reply byte is consumed after the struct; its value is not used.
                var odp = Connection.Stream.ReadByte();
            }, 58);
        }
        
        void WyslijParametryGlobalne()
        {
            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                SettingsGlobalSerialize(ser);
            }, 53);
        }

        /// <summary>
        /// Builds the text upload image in _memoryStream: language count byte, text count, a table
        /// of (ID, length) pairs, the text bodies in the same order, the LCD conversion table as
        /// (Unicode, LCD byte) pairs, then one character map per language. Bodies are buffered in
        /// datas so the length table can precede them.
        /// </summary>
        void ConvertTexts()
        {
            _memoryStream = new MemoryStream();

            _memoryStream.WriteByte((byte)TextsResource.Languages.Count);
            _memoryStream.WriteShort((short)TextsResource.Texts.Count);

            var datas = new List<byte[]>();
            foreach (var text in TextsResource.Texts)
            {
                _memoryStream.WriteShort((short)text.ID);

                var data = text.Serialize(TextsResource.Languages, TextsResource.LCDConversions);
                _memoryStream.WriteShort((short)data.Length);

                datas.Add(data);
            }

            foreach (var data in datas)
            {
                _memoryStream.Write(data, 0, data.Length);
            }

            var convs = TextsResource.LCDConversions;
            _memoryStream.WriteUint16((UInt16)convs.Count());
            foreach (var conv in convs)
            {
                _memoryStream.WriteUint16(conv.Unicode);
                _memoryStream.WriteByte(conv.LCD);
            }

            // Every language needs a CharsMaps entry or First throws. Each map starts with 8 zero
            // bytes, then 8 bytes per definition in Id order, each byte built from five
            // consecutive elements of def.Data through a BitArray, so a definition consumes 40
            // elements.
            foreach (var map in TextsResource.Languages.Select(l => TextsResource.CharsMaps.First(m => m.Lang == l)))
            {
                var bytes = new List<byte>();
                bytes.AddRange(Enumerable.Repeat((byte)0, 8));

                foreach (var def in map.Data.OrderBy(d => d.Id))
                {
                    for (int i = 0; i < 8; i++)
                    {
                        var skip = def.Data.Skip(i * 5);
                        var take = skip.Take(5);
                        var arr = take.ToArray();
                        var bitarray = new System.Collections.BitArray(arr);

                        byte[] temp = new byte[1];

                        bitarray.CopyTo(temp, 0);

                        bytes.Add(temp[0]);
                    }
                }

                _memoryStream.Write(bytes.ToArray());
            }
        }
        /// <summary>
        /// Converts, refuses images over 23000 bytes by setting TextsErrorMessage and returning,
        /// then streams the image. Afterwards a selected language index that no longer exists is
        /// reset to 0 and the global settings are resent.
        /// </summary>
        public void WriteTexts()
        {
            TextsErrorMessage = null;

            ConvertTexts();

            if (_memoryStream.Length > 23000)
            {
                TextsErrorMessage = "Ilość języków poza zakresem!";
                return; 
            }

            Connection.SendData(() =>
            {
                _memoryStream.Position = 0L;

                ProgressAction?.Invoke(0);

                // Before each chunk the device sends one byte; the host answers with a length byte
                // and up to 10 data bytes. A chunk shorter than 10 ends the transfer, so a 25-byte
                // image goes as 10, 10, 5 and a 20-byte image ends with an empty chunk: 10, 10, 0.
                while (true)
                {
                    Connection.Stream.ReadByte();

                    var buff = new byte[10];
                    var read = _memoryStream.Read(buff, 0, 10);

                    Connection.Stream.WriteByte((byte)read);
                    Connection.Stream.Write(buff, 0, read);

                    // Progress is the share of the image already read: after 10 of 25 bytes it is
                    // 40.
                    ProgressAction?.Invoke((int)(100 * _memoryStream.Position / _memoryStream.Length));

                    if (read < 10) break;
                }
                ProgressAction?.Invoke(100);
            }, 209);

            // Runs after the upload, since an index at or above the new language count would point
            // past the table.
            if (_otherSettings.JezykIdx >= TextsResource.Languages.Count)
            {
                Thread.Sleep(250);

                _otherSettings.JezykIdx = 0;

                WyslijParametryGlobalne();
            }
        }

        /// <summary>
        /// Skipped when there are no manufacturers. Builds a count, one fixed entry per
        /// manufacturer, then all names, and sends the result in 20-byte chunks, each prefixed with
        /// its length and followed by one reply byte; a final 0 length byte ends the stream.
        /// </summary>
        public void WriteTraceability()
        {
            MemoryStream mem;
            if (TraceabilityDataBase.Manufacturers.Count <= 0) return;

            mem = new MemoryStream();

            var nameBytesList = new List<byte[]>();

            mem.WriteUint16((ushort)TraceabilityDataBase.Manufacturers.Count);

            foreach (var m in TraceabilityDataBase.Manufacturers)
            {
                var codeBytes = Encoding.ASCII.GetBytes(m.Code);
                // Names are cut to 35 characters; in UTF-16 that is at most 70 bytes, which fits
                // the length byte. A null name becomes empty.
                var name = m.Name != null && m.Name.Length > 35 ? m.Name?.Substring(0, 35) : m.Name;
                var bytes = Encoding.Unicode.GetBytes(name ?? "");

                nameBytesList.Add(bytes);

                // Each entry is 5 bytes: the first two ASCII bytes of Code, those two again, then
                // the name length; Code must have at least two characters or Write throws.
                mem.Write(codeBytes, 0, 2);
                mem.Write(codeBytes, 0, 2);
                mem.WriteByte((byte)bytes.Length);
            }

            foreach (var bytes in nameBytesList)
            {
                mem.Write(bytes, 0, bytes.Length);
            }

            Connection.SendData(() =>
                {
                    mem.Seek(0, SeekOrigin.Begin);

                    var buff = new byte[20];
                    var read = 0;
                    while ((read = mem.Read(buff, 0, 20)) > 0)
                    {
                        Connection.Stream.WriteByte((byte)read);
                        Connection.Stream.Write(buff, 0, read);

                        Connection.Stream.ReadByte();
                    }

                    Connection.Stream.WriteByte(0);
                }, 60
            );
        }

        /// <summary>
        /// Marks calibration active before talking to the device, so EnqueueCorrectionUpdate
        /// accepts voltage requests at once. Then calls PrzelaczOkno(123), sends field 1 = 2 with
        /// the requested voltage in tenths (the same message UstawNapiecieKalibracji sends), then
        /// field 1 = 1, and reads measurements, with 200 ms between steps.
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
                ser.WriteDataU8(1, 2);
                ser.WriteDataU16(2, (UInt16)(WeldingPower.RequestedVoltage * 10));
                ser.WriteEndData();
            },202);

            Thread.Sleep(200);

            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                ser.WriteBeginStruct(0);
                ser.WriteDataU8(1, 1);
                ser.WriteEndData();
            }, 202);

            Thread.Sleep(200);

            PobierzAktualneParametry();
        }

        /// <summary>
        /// Returns early when already stopping or not calibrating. Sends field 1 = 0, then polls
        /// measurements every 250 ms while Power exceeds 10, for at most 60 polls (about 15 s of
        /// sleeping), before PrzelaczOkno(0) and clearing both flags. While it runs,
        /// WriteCorrections zeroes every queue.
        /// </summary>
        public void StopKalibracja()
        {
            if (_stopCalibrationPending) return;

            if (!CalibrationMode.Activated) return;

            _stopCalibrationPending = true;

            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                ser.WriteBeginStruct(0);
                ser.WriteDataU8(1, 0);
                ser.WriteEndData();
            }, 202);

            int t = 60;
            while (WeldingPower.Power > 10 && t-- > 0)
            {
                PobierzAktualneParametry();
                Thread.Sleep(250);
            }

            PrzelaczOkno(0);

            _stopCalibrationPending = false;

            CalibrationMode.Activated = false;

            NotifyPropertyChanged("CalibrationMode");
        }
        /// <summary>
        /// Sends the current RequestedVoltage in tenths, 40 → 400; WriteCorrections calls it when a
        /// requested-voltage change is queued.
        /// </summary>
        public void UstawNapiecieKalibracji()
        {
            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                ser.WriteBeginStruct(0);
                ser.WriteDataU8(1, 2);
                ser.WriteDataU16(2, (UInt16)(WeldingPower.RequestedVoltage * 10));
                ser.WriteEndData();
            }, 202);
        }

        /// <summary>
        /// Sends all five corrections in one message; temperature corrections as unsigned bytes,
        /// the others as signed.
        /// </summary>
        public void UstawKorektyKalibracji()
        {
            Connection.SendData(() =>
            {
                var ser = new BinarySerializer(Connection.Stream);
                ser.WriteBeginStruct(0);
                ser.WriteDataU8(1, 3);
                ser.WriteDataS8(2, (SByte)WeldingPower.VoltageCorrection);
                ser.WriteDataS8(3, (SByte)WeldingPower.CurrentCorrection);
                ser.WriteDataS8(4, (SByte)InputPower.VoltageCorrection);
                ser.WriteDataU8(5, (Byte)Temperatures.OutsideCorrection);
                ser.WriteDataU8(6, (Byte)Temperatures.TransformerCorrection);
                ser.WriteEndData();
            }, 202);
        }

        /// <summary>
        /// Reopens Usart, runs an exchange that reads one byte, waits 200 ms, then serves firmware
        /// pages on request.
        /// </summary>
        public void FirmwareUpgrade()
        {
            Connection.Usart.Close();
            Connection.Usart.Open();

            Connection.SendData(() =>
            {
                Connection.Usart.ReadByte();
            }, 1);

            Thread.Sleep(200);

            var success = false;

            Connection.SendData(() =>
            {
                var data = FlashFile.Data.ToArray();

                // The device asks for a page count; the host clamps it to FlashFile.PagesCount and
                // echoes the result, which bounds all later page indexes.
                int deviceRequestedPageCount = Connection.Stream.ReadUint16();
                deviceRequestedPageCount = Math.Min(deviceRequestedPageCount, FlashFile.PagesCount);
                Connection.Stream.WriteUint16((ushort)deviceRequestedPageCount);

                while (true)
                {
                    // requested page index after each data package
                    int deviceRequestedPage = Connection.Stream.ReadUint16();

                    // Progress is reported about every 1%: with 500 pages the step is 5, so pages
                    // 0, 5, 10… report; under 100 pages the step is 1 and every page reports.
                    if ((deviceRequestedPage % Math.Max(1, deviceRequestedPageCount / 100)) == 0)
                    {
                        ProgressAction?.Invoke(100 * deviceRequestedPage / deviceRequestedPageCount);
                    }

                    // The device ends the loop by requesting an index at or beyond the count;
                    // otherwise page n is sent from offset n × PageSize.
                    if (deviceRequestedPage >= deviceRequestedPageCount) break;

                    Connection.Stream.Write(data, deviceRequestedPage * FlashFile.PageSize, FlashFile.PageSize);
                }

                success = true;
            }, 3);

            // success is set only when the transfer lambda reaches its end; otherwise −1 is
            // reported.
            ProgressAction?.Invoke(success ? 100 : -1);
        }
        
        /// <summary>
        /// Writes the owner strings with ids 1–3, empty ones as a single space, pausing 100 ms
        /// after each, 0.3 s in all.
        /// </summary>
        public void WlascicielSerialize(BinarySerializer ser, byte id = 0)
        {
            ser.WriteBeginStruct(id);
            
            ser.WriteDataStringUNICODE(1, string.IsNullOrEmpty(WelderOwner.Name1) ? " " : WelderOwner.Name1);
            System.Threading.Thread.Sleep(100);
            ser.WriteDataStringUNICODE(2, string.IsNullOrEmpty(WelderOwner.Name2) ? " " : WelderOwner.Name2);
            System.Threading.Thread.Sleep(100);
            ser.WriteDataStringUNICODE(3, string.IsNullOrEmpty(WelderOwner.Address1) ? " " : WelderOwner.Address1);
            System.Threading.Thread.Sleep(100);

            ser.WriteEndData();
        }

        public void WlascicielDeserialize(SerializableStruct data)
        {
            WelderOwner.Name1 = data.GetData<string>(1);
            WelderOwner.Name2 = data.GetData<string>(2);
            WelderOwner.Address1 = data.GetData<string>(3);
        }

        /// <summary>
        /// Reads basic settings only when connected; otherwise Initialized is left unchanged.
        /// </summary>
        public override void Initialize()
        {
            if (Connection.Connected)
            {
                PobierzUstawieniaPodstawowe();
                Initialized = true;
            }
        }

        #region ITextDevice

        /// <summary>
        /// Shared between ConvertTexts, which replaces it on each call, and the WriteTexts
        /// transfer, which rewinds it.
        /// </summary>
        MemoryStream _memoryStream;
        
        TextsResource textsResource;
        public TextsResource TextsResource { get { return textsResource; } set { if (Equals(textsResource, value)) return; textsResource = value; NotifyPropertyChanged(); } }

        private string textsErrorMessage;
        /// <summary>
        /// Set when the text image is too large; cleared at the start of each WriteTexts.
        /// </summary>
        public string TextsErrorMessage { get { return textsErrorMessage; } set { if (string.Equals(textsErrorMessage, value, StringComparison.Ordinal)) return; textsErrorMessage = value; NotifyPropertyChanged(); } }

        #endregion

        System.Action<int> progressAction;
        /// <summary>
        /// Receives percentages 0–100 from WriteTexts and FirmwareUpgrade, and −1 when the firmware
        /// transfer didn't complete.
        /// </summary>
        public System.Action<int> ProgressAction { get { return progressAction; } set { if (Equals(progressAction, value)) return; progressAction = value; NotifyPropertyChanged(); } }
    }
}
