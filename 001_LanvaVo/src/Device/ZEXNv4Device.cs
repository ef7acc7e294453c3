using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using LanvaVo.Device.Parameters;
using LanvaVo.Device.ZEXNv4;
using LanvaVo.Resources;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using LanvaVo.View;
using Microsoft.Practices.ServiceLocation;

namespace LanvaVo.Device
{
    /// <summary>
    /// Device driver that reads and writes a welder's settings, texts, traceability data,
    /// statistics, live measurements and weld records over a JSON command channel. Each operation
    /// is reached through the Actions table built in the constructor.
    /// </summary>
    public class ZEXNv4Device : DeviceBase, ITextDevice, IProgressAction
    {
        private EthProtocol protocol;
        private JsonCommunication communication;
        private readonly Dictionary<DeviceModel, byte> deviceModelAdapter;
        private bool? gpsOnOff;
        private bool stopCalibrationPending = false;
        private DeviceSettings _savedSettings;
        private readonly IDateTimeParser dateTimeParser;

        /// <summary>
        /// Total of all pending correction requests. Null-safe, so it is 0 before the measurement
        /// objects exist. UpdateCorrections uses a non-zero total to decide whether to send
        /// corrections.
        /// </summary>
        private int correctionsQueue
        {
            get
            {
                return (Temperatures?.OutsideCorrectionQueue ?? 0)
                    + (Temperatures?.TransformerCorrectionQueue ?? 0)
                    + (InputPower?.VoltageCorrectionQueue ?? 0)
                    + (WeldingPowerSettings?.RequestedVoltageCorrectionQueue ?? 0)
                    + (WeldingPower?.VoltageCorrectionQueue ?? 0)
                    + (WeldingPower?.CurrentCorrectionQueue ?? 0);
            }
        }

        public ZEXNv4Device(IDateTimeParser dateTimeParser)
            : this()
        {
            // Needs the parser because weld records are parsed through it when downloading and
            // when loading from file.
            this.dateTimeParser = dateTimeParser ?? throw new ArgumentNullException("dateTimeParser");
            // Registers this device's parser selector. WeldsParser then routes raw Weld objects
            // through ZEXNv4WeldParser. Only here: a device built without a parser (the firmware
            // export's) must not take the selector from the connected device.
            WeldsParser.SelectParser = SelectParser;
        }

        public TextsResource TextsResource { get { return textsResource; } set { if (Equals(textsResource, value)) return; textsResource = value; this.NotifyPropertyChanged("TextsResource"); } }
        private TextsResource textsResource;
        public string TextsErrorMessage { get { return textsErrorMessage; } set { if (string.Equals(textsErrorMessage, value)) return; textsErrorMessage = value; this.NotifyPropertyChanged("TextsErrorMessage"); } }
        private string textsErrorMessage;

        public Action<int> ProgressAction { get { return progressAction; } set { if (Equals(progressAction, value)) return; progressAction = value; this.NotifyPropertyChanged("ProgressAction"); } }
        private Action<int> progressAction;
        public ZEXN800Statistics Statistics { get { return statistics; } set { if (Equals(statistics, value)) return; statistics = value; this.NotifyPropertyChanged("Statistics"); } }
        private ZEXN800Statistics statistics;

        private LimitedWelderOperatorList welderOperatorList = new LimitedWelderOperatorList() { MaxCount = 10 };
        private LimitedConstructionSiteList constructionSiteList = new LimitedConstructionSiteList() { MaxCount = 10 };

        public ZEXNv4Device()
        {
            // Maps each UI action to its handler. SaveWelds reads WeldsFile.FileName when the
            // action runs, not when the table is built. The brightness actions do nothing on this
            // device.
            Actions = new Dictionary<DeviceAction, Action>() {
                { DeviceAction.Initialize, Initialize},
                { DeviceAction.ReadBasicParameters, LoadDeviceSettings},
                { DeviceAction.WriteBasicParameters, SendDeviceSettings},
                { DeviceAction.WriteAdvancedParameters, SendAdvancedParameters},
                { DeviceAction.WriteTexts, SendTexts},
                { DeviceAction.FormatMemory, FormatMemory},
                { DeviceAction.WriteTraceability, SendTraceability},
                { DeviceAction.CalibrationStart, StartWelding},
                { DeviceAction.CalibrationStop, StopWelding},
                { DeviceAction.ReadLog, LoadStatistics},
                { DeviceAction.WriteCorrections, UpdateCorrections},
                { DeviceAction.ReadMeasurements, ReadMeasurements},
                { DeviceAction.IncreaseInputVoltageCorrection, () => { EnqueueCorrectionUpdate(DeviceAction.IncreaseInputVoltageCorrection); } },
                { DeviceAction.DecreaseInputVoltageCorrection, () => { EnqueueCorrectionUpdate(DeviceAction.DecreaseInputVoltageCorrection); } },
                { DeviceAction.IncreaseWeldingVoltageCorrection, () => { EnqueueCorrectionUpdate(DeviceAction.IncreaseWeldingVoltageCorrection); } },
                { DeviceAction.DecreaseWeldingVoltageCorrection, () => { EnqueueCorrectionUpdate(DeviceAction.DecreaseWeldingVoltageCorrection); } },
                { DeviceAction.IncreaseWeldingCurrentCorrection, () => { EnqueueCorrectionUpdate(DeviceAction.IncreaseWeldingCurrentCorrection); } },
                { DeviceAction.DecreaseWeldingCurrentCorrection, () => { EnqueueCorrectionUpdate(DeviceAction.DecreaseWeldingCurrentCorrection); } },
                { DeviceAction.IncreaseOutsideTemperatureCorrection, () => { EnqueueCorrectionUpdate(DeviceAction.IncreaseOutsideTemperatureCorrection); } },
                { DeviceAction.DecreaseOutsideTemperatureCorrection, () => { EnqueueCorrectionUpdate(DeviceAction.DecreaseOutsideTemperatureCorrection); } },
                { DeviceAction.IncreaseTransformerTemperatureCorrection, () => { EnqueueCorrectionUpdate(DeviceAction.IncreaseTransformerTemperatureCorrection); } },
                { DeviceAction.DecreaseTransformerTemperatureCorrection, () => { EnqueueCorrectionUpdate(DeviceAction.DecreaseTransformerTemperatureCorrection); } },
                { DeviceAction.SetRequestedWeldingVoltage, () => { EnqueueCorrectionUpdate(DeviceAction.SetRequestedWeldingVoltage); } },
                { DeviceAction.DownloadWelds, DownloadWelds},
                { DeviceAction.SaveWelds, () => SaveWelds(WeldsFile.FileName)},
                { DeviceAction.IncreaseDisplayBrightness, EmptyMethod },
                { DeviceAction.DecreaseDisplayBrightness, EmptyMethod },
            };


            Cables = New.Cables();
            Cables.LengthList = new Dictionary<double, string> { { 2.0, "2 m" }, { 2.5, "2,5 m" }, { 3.0, "3 m" }, { 3.5, "3.5 m" }, { 4.0, "4 m" }, { 4.5, "4.5 m" }, { 5.0, "5 m" }, { 5.5, "5.5 m" }, { 6.0, "6 m" } };
            Cables.Length = 3.0;
            CalibrationDates = New.Calibration();
            CalibrationMode = new DeviceCalibrationMode { Activated = false };
            ConstructionSiteList = constructionSiteList;
            Cooling = new CoolingOption { Cooling = true };
            ((CoolingOption)Cooling).PropertyChanged += DevicePropertyChanged;
            // Maps each selectable model to the device type byte. Several models share a byte, so
            // a reverse lookup by byte returns the first matching entry in this order.
            deviceModelAdapter = new Dictionary<DeviceModel, byte>
            {
                { DeviceModel.ZEEN_800 , (byte)LanvaVo.Device.ZEXNv4.DeviceType.SyncroWelderSandard },
                { DeviceModel.ZEEN_2000, (byte)LanvaVo.Device.ZEXNv4.DeviceType.SyncroWelderLarge },
                { DeviceModel.ZEEN_3000, (byte)LanvaVo.Device.ZEXNv4.DeviceType.SyncroWelderXLarge },
                { DeviceModel.ZEEN_3000_PLUS, (byte)LanvaVo.Device.ZEXNv4.DeviceType.SyncroWelderXLarge },
                { DeviceModel.ZEEN_800_IXNORO, (byte)LanvaVo.Device.ZEXNv4.DeviceType.SyncroWelderSandard },
                { DeviceModel.ZEEN_2000_IXNORO, (byte)LanvaVo.Device.ZEXNv4.DeviceType.SyncroWelderLarge },
                { DeviceModel.ZEEN_800_MIDEREL, (byte)LanvaVo.Device.ZEXNv4.DeviceType.SyncroWelderSandard },
                { DeviceModel.ZEEN_2000_MIDEREL, (byte)LanvaVo.Device.ZEXNv4.DeviceType.SyncroWelderLarge },
                { DeviceModel.ZEEN_3000_MIDEREL, (byte)LanvaVo.Device.ZEXNv4.DeviceType.SyncroWelderXLarge },
                { DeviceModel.ZERN_800, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder800 },
                { DeviceModel.ZERN_2000, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder2000 },
                { DeviceModel.ZERN_3000, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder3000 },
                { DeviceModel.ZERN_3000_PLUS, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder3000 },
                { DeviceModel.ZERN_800_LORRILIA, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder800 },
                { DeviceModel.ZERN_2000_LORRILIA, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder2000 },
                { DeviceModel.ZERN_3000_LORRILIA, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder3000 },
                { DeviceModel.ZERN_800_ZENTAVAN, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder800 },
                { DeviceModel.ZERN_2000_ZENTAVAN, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder2000 },
                { DeviceModel.ZERN_800_TELROREL, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder800 },
                { DeviceModel.ZERN_800_OBVARA, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder800 },
                { DeviceModel.ZERN_800_IXNORO, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder800 },
                { DeviceModel.ZERN_2000_IXNORO, (byte)LanvaVo.Device.ZEXNv4.DeviceType.RefWelder2000 },
                { DeviceModel.ZEEN_2000_TELROREL_Privotec , (byte)LanvaVo.Device.ZEXNv4.DeviceType.SyncroWelderLarge },
            };
            // The SEPARATOR entries are list headings only. They have no entry in
            // deviceModelAdapter, so selecting one and then building settings throws
            // KeyNotFoundException.
            this.DeviceType = new DeviceType() { DeviceBrand = DeviceBrand.ZEXNv4, DeviceModel = DeviceModel.NONE, DeviceModelList = new Dictionary<DeviceModel, string>()
            {
                { DeviceModel.SEPARATOR1, " ZEEN" },
                { DeviceModel.ZEEN_800, DeviceModel.ZEEN_800.GetDescription() },
                { DeviceModel.ZEEN_2000, DeviceModel.ZEEN_2000.GetDescription() },
                { DeviceModel.ZEEN_3000, DeviceModel.ZEEN_3000.GetDescription() },
                { DeviceModel.ZEEN_3000_PLUS, DeviceModel.ZEEN_3000_PLUS.GetDescription() },
                { DeviceModel.ZEEN_800_IXNORO, DeviceModel.ZEEN_800_IXNORO.GetDescription() },
                { DeviceModel.ZEEN_2000_IXNORO, DeviceModel.ZEEN_2000_IXNORO.GetDescription() },
                { DeviceModel.ZEEN_800_MIDEREL, DeviceModel.ZEEN_800_MIDEREL.GetDescription() },
                { DeviceModel.ZEEN_2000_MIDEREL, DeviceModel.ZEEN_2000_MIDEREL.GetDescription() },
                { DeviceModel.ZEEN_3000_MIDEREL, DeviceModel.ZEEN_3000_MIDEREL.GetDescription() },
                { DeviceModel.ZEEN_2000_TELROREL_Privotec, DeviceModel.ZEEN_2000_TELROREL_Privotec.GetDescription() },
                { DeviceModel.SEPARATOR2, " ZERN" },
                { DeviceModel.ZERN_800, DeviceModel.ZERN_800.GetDescription() },
                { DeviceModel.ZERN_2000, DeviceModel.ZERN_2000.GetDescription() },
                { DeviceModel.ZERN_3000, DeviceModel.ZERN_3000.GetDescription() },
                { DeviceModel.ZERN_3000_PLUS, DeviceModel.ZERN_3000_PLUS.GetDescription() },
                { DeviceModel.ZERN_800_LORRILIA, DeviceModel.ZERN_800_LORRILIA.GetDescription() },
                { DeviceModel.ZERN_2000_LORRILIA, DeviceModel.ZERN_2000_LORRILIA.GetDescription() },
                { DeviceModel.ZERN_3000_LORRILIA, DeviceModel.ZERN_3000_LORRILIA.GetDescription() },
                { DeviceModel.ZERN_800_ZENTAVAN, DeviceModel.ZERN_800_ZENTAVAN.GetDescription() },
                { DeviceModel.ZERN_2000_ZENTAVAN, DeviceModel.ZERN_2000_ZENTAVAN.GetDescription() },
                { DeviceModel.ZERN_800_TELROREL, DeviceModel.ZERN_800_TELROREL.GetDescription() },
                { DeviceModel.ZERN_800_OBVARA, DeviceModel.ZERN_800_OBVARA.GetDescription() },
                { DeviceModel.ZERN_800_IXNORO, DeviceModel.ZERN_800_IXNORO.GetDescription() },
                { DeviceModel.ZERN_2000_IXNORO, DeviceModel.ZERN_2000_IXNORO.GetDescription() },
            } };
            ((DeviceType)this.DeviceType).PropertyChanged += DeviceTypeChanged;
            ErrorDescription = new Dictionary<int, string> { { 0, Lang.MARK_OK }, { 1, Lang.MARK_ERROR_1 }, { 2, Lang.MARK_ERROR_2 }, { 3, Lang.MARK_ERROR_3 } };
            InputPower = New.InputPower();
            InputPower.Voltage = 0.0;
            InputPower.VoltageCorrectionQueue = 0;
            InputPower.Frequency = new double?(0.0);
            Protection = New.Protection();
            Protection.CanConfigure = true;
            Protection.PinCodeOption = false;
            Protection.PinCodeOnOff = false;
            RecordWelding = new RecordWelding { Location = true, Traceability = true };
            ((RecordWelding)RecordWelding).PropertyChanged += DevicePropertyChanged;
            SerialNumber = new WelderSerialNumber(new List<string> { "{NF}/{RP:2}", "{NF:4}/{RP:4}" });
            SoftwareVersion = new Version();
            Temperatures = New.Temperatures();
            Temperatures.Outside = new double?(0.0);
            // Default corrections of 49 with a scale of 100. When stored this gives Multiply =
            // (100 - 49) / 100 = 0.51.
            Temperatures.OutsideCorrection = 49.0;
            Temperatures.OutsideCorrectionIncrement = new double?(-1.0);
            Temperatures.OutsideCorrectionQueue = 0;
            Temperatures.Transformer = new double?(0.0);
            Temperatures.TransformerCorrection = 49.0;
            Temperatures.TransformerCorrectionIncrement = new double?(-1.0);
            Temperatures.TransformerCorrectionQueue = 0;
            TraceabilityDataBase = ServiceLocator.Current.GetInstance<ITraceabilityDataBase>();
            this.WelderMemory = New.WelderMemory();
            this.WelderMemory.Free = new int?(0);
            WelderOwner = New.WelderOwner();
            WelderOwner.Name1 = string.Empty;
            WelderOwner.Name2 = string.Empty;
            WelderOwner.Address1 = string.Empty;
            WelderManufacturer = New.Manufacturer();
            WelderOperatorList = welderOperatorList;
            WeldingPower = New.WeldingPower();
            // Limits, settings and live power all point to the same object. A queue or value set
            // through one is seen through the others.
            WeldingPowerLimits = WeldingPower;
            WeldingPowerSettings = WeldingPower;
            WeldingPowerSettings.RequestedVoltage = 40.0;
            WeldingPowerSettings.RequestedVoltageCorrectionQueue = 0;
            WeldingPower.Voltage = 0.0;
            WeldingPower.VoltageCorrectionQueue = 0;
            WeldingPower.Current = 0.0;
            WeldingPower.CurrentCorrectionQueue = 0;
            WeldingPower.Resistance = new double?(0.0);
            WeldingPower.Power = new double?(0.0);

            // Starts from every IZEXNv4Weld property. AdjustWeldProperties later removes the
            // fields that are switched off.
            WeldRecordPropertyNameList = typeof(IZEXNv4Weld).GetProperties().Select(pi => pi.Name).ToList();
            WeldsFile = New.WeldsFile();
            WeldsFile.FileExt = ".zee4";
        }

        /// <summary>
        /// Turns histogram buckets into items covering [min, min + step]. minValue advances for
        /// null buckets too, so later buckets keep their true range. Example: MinValue 180, Step 5,
        /// third item covers 190 to 195.
        /// </summary>
        static IList<StatisticsItem> Convert(StatisticsValue<int> statistics, StatisticsType type)
        {
            var items = new List<StatisticsItem>();
            var minValue = statistics.MinValue;
            var step = statistics.Step;
            foreach (var item in statistics.Items)
            {
                if (item != null)
                {
                    items.Add(new StatisticsItem
                    {
                        Type = type,
                        Count = item.Count,
                        FirstTimeStamp = item.FirstTimePoint,
                        LastTimeStamp = item.LastTimePoint,
                        MinValue = minValue,
                        MaxValue = minValue + step,
                    });
                }
                // Must run even when the item is null, or every following bucket would shift down
                // one step.
                minValue += step;
            }
            return items;
        }

        private void LoadStatistics()
        {
            var deviceStatistics = communication.Transmit<LanvaVo.Device.ZEXNv4.Statistics>("GetStatistics", null);
            var statistics = new List<StatisticsItem>();
            statistics.AddRange(Convert(deviceStatistics.InputVoltage, StatisticsType.InputVoltage));
            statistics.AddRange(Convert(deviceStatistics.OutputVoltage, StatisticsType.OutputVoltage));
            statistics.AddRange(Convert(deviceStatistics.OutputCurrent, StatisticsType.OutputCurrent));
            statistics.AddRange(Convert(deviceStatistics.TempTransformer, StatisticsType.TempTransformer));
            statistics.AddRange(Convert(deviceStatistics.TempOutside, StatisticsType.TempOutside));
            statistics.AddRange(Convert(deviceStatistics.PowerOn, StatisticsType.PowerOn));
            Statistics = new ZEXN800Statistics { Items = statistics };
            // Setting Statistics already raises the notification when the value changes. This call
            // raises it again.
            NotifyPropertyChanged("Statistics");
        }

        private void FormatMemory()
        {
            communication.Transmit<FormatMemoryData>("FormatMemory", new LanvaVo.Device.ZEXNv4.FormatMemoryData() { Mode = FormatMode.Welds }, null);
        }

        /// <summary>
        /// Only the Weld input type has a parser. Any other type gets null.
        /// </summary>
        private Func<object, object, object> SelectParser(System.Type inputType, DeviceBrand deviceBrand, DeviceModel deviceModel, Version version, IDateTimeParser dateTimeParser)
        {
            return
                inputType == typeof(Weld) ? (a, b) => ZEXNv4WeldParser.Parse((Weld)a, dateTimeParser, ref b) :
                null;
        }

        private void DeviceTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DeviceType.DeviceModel)))
            {
                // Weld recording is available only on models whose enum name starts with "ZEEN".
                this.RecordWelding.Enabled = this.DeviceType.DeviceModel.ToString().StartsWith("ZEEN");
                UpdateRecordWeldingCanConfigure();
            }
        }

        /// <summary>
        /// Builds the list of recording options the user may change. OutputEnergy is always
        /// included. Location is offered while GPS is unknown (null) or on, and only when recording
        /// is enabled.
        /// </summary>
        private void UpdateRecordWeldingCanConfigure()
        {
            var can = new List<string>();
            if (this.RecordWelding.Enabled)
            {
                if (this.gpsOnOff != false)
                {
                    can.Add(nameof(this.RecordWelding.Location));
                }
                can.Add(nameof(this.RecordWelding.Traceability));
                can.Add(nameof(this.RecordWelding.InfoText));
            }
            can.Add(nameof(this.RecordWelding.OutputEnergy));
            this.RecordWelding.CanConfigure = can;
        }

        private void StopWelding()
        {
            var data = new WeldingData() { Action = WeldingDataAction.Stop };
            communication.Transmit<WeldingData>("Welding", data, null);
            CalibrationMode.Activated = false;
            NotifyPropertyChanged("CalibrationMode");
        }

        private void StartWelding()
        {
            // Calibration welding starts only while an input frequency above 1 is measured.
            if (InputPower.Frequency > 1)
            {
                var data = new WeldingData() { Action = WeldingDataAction.Start, Voltage = (float)WeldingPowerSettings.RequestedVoltage };
                communication.Transmit<WeldingData>("Welding", data, null);
                CalibrationMode.Activated = true;
                NotifyPropertyChanged("CalibrationMode");
            }
            else
            {
                // With no input frequency, the queue is set to 667 instead of starting. The next
                // UpdateCorrections decrements it to 666, which the check there keeps as 1, so
                // corrections keep being sent whether or not calibration is active.
                InputPower.VoltageCorrectionQueue = 667;
            }
        }

        private void UpdateWeldingVoltage()
        {
            var data = new WeldingData() { Action = WeldingDataAction.Update, Voltage = (float)WeldingPowerSettings.RequestedVoltage };
            communication.Transmit<WeldingData>("Welding", data, null);
        }

        /// <summary>
        /// The selector must be a plain property access on an int property, for example e =&gt;
        /// e.Queue. Any other expression fails the casts.
        /// </summary>
        public void IncreaseCorrectionQueue<TEntity, TProperty>(TEntity entity, System.Linq.Expressions.Expression<Func<TEntity, TProperty>> propertySelector)
        {
            var prop = ((System.Reflection.PropertyInfo)((System.Linq.Expressions.MemberExpression)propertySelector.Body).Member);
            prop.SetValue(entity, (int)prop.GetValue(entity) + 1);
        }

        /// <summary>
        /// Sends at most one kind of update per call. A pending requested-voltage change takes
        /// priority over the measurement corrections. The voltage is sent to the device only while
        /// calibration is active.
        /// </summary>
        private void UpdateCorrections()
        {
            // Queues stay alive only while calibration runs and no stop is pending. Otherwise each
            // queue drops to 0 after one send.
            var enableQueue = CalibrationMode.Activated && !stopCalibrationPending;
            if (WeldingPowerSettings.RequestedVoltageCorrectionQueue > 0)
            {
                if (CalibrationMode.Activated)
                {
                    UpdateWeldingVoltage();
                }
                // Decrements, then collapses to 1 or 0. Several clicks queued together result in
                // one send per call, not one per click.
                WeldingPowerSettings.RequestedVoltageCorrectionQueue = (--WeldingPowerSettings.RequestedVoltageCorrectionQueue) > 0 && enableQueue ? 1 : 0;
                NotifyPropertyChanged("WeldingPowerSettings");
            }
            else if (correctionsQueue > 0)
            {
                SendCorrections();
                Temperatures.TransformerCorrectionQueue = (--Temperatures.TransformerCorrectionQueue) > 0 && enableQueue ? 1 : 0;
                Temperatures.OutsideCorrectionQueue = (--Temperatures.OutsideCorrectionQueue) > 0 && enableQueue ? 1 : 0;
                // Besides the normal rule, a value of 666 after the decrement keeps this queue at
                // 1. That value comes from the 667 set in StartWelding.
                InputPower.VoltageCorrectionQueue = ((--InputPower.VoltageCorrectionQueue) > 0 && enableQueue) || InputPower.VoltageCorrectionQueue == 666 ? 1 : 0;
                WeldingPower.VoltageCorrectionQueue = (--WeldingPower.VoltageCorrectionQueue) > 0 && enableQueue ? 1 : 0;
                WeldingPower.CurrentCorrectionQueue = (--WeldingPower.CurrentCorrectionQueue) > 0 && enableQueue ? 1 : 0;
                NotifyPropertyChanged("Temperatures");
                NotifyPropertyChanged("InputPower");
                NotifyPropertyChanged("WeldingPower");
            }
        }


        private void SendCorrections()
        {
            communication.Transmit<MeasurementsCorrections>("SetCorrections", StoreCorrections(), null);
        }

        /// <summary>
        /// Turns a device multiplier back into the correction shown to the user: correction = scale
        /// - Multiply * scale. This is the inverse of the overload below. Example: Multiply 0.51
        /// with scale 100 gives 49.
        /// </summary>
        private static double GetCorrection<T>(LinearCompensationParams<T> correction, double multiply)
        {
            return multiply - correction.Multiply * multiply;
        }

        /// <summary>
        /// Turns a user correction into a multiplier: Multiply = (scale - correction) / scale. The
        /// scale must not be 0. Example: input voltage correction 0 with scale -1000 gives Multiply
        /// 1.
        /// </summary>
        private static LinearCompensationParams<T> GetCorrection<T>(double correction, double multiply)
        {
            return new LinearCompensationParams<T>() { Multiply = (float)((multiply - correction) / multiply) };
        }

        /// <summary>
        /// The scales used here must match those in StoreCorrections, or a read then write round
        /// trip would change the corrections.
        /// </summary>
        private void LoadCorrections(MeasurementsCorrections corrections)
        {
            InputPower.VoltageCorrection = GetCorrection(corrections.InputVoltage, -1000);
            WeldingPower.VoltageCorrection = GetCorrection(corrections.OuputVoltage, -15000);
            WeldingPower.CurrentCorrection = GetCorrection(corrections.OutputCurrent, -5000);
            Temperatures.OutsideCorrection = GetCorrection(corrections.TempOutside, 100);
            Temperatures.TransformerCorrection = GetCorrection(corrections.TempTransformer, 100);
        }

        private MeasurementsCorrections StoreCorrections()
        {
            return new MeasurementsCorrections
            {
                InputVoltage = GetCorrection<float>(InputPower.VoltageCorrection, -1000),
                OuputVoltage = GetCorrection<float>(WeldingPower.VoltageCorrection, -15000),
                OutputCurrent = GetCorrection<float>(WeldingPower.CurrentCorrection, -5000),
                TempOutside = GetCorrection<float>(Temperatures.OutsideCorrection, 100),
                TempTransformer = GetCorrection<float>(Temperatures.TransformerCorrection, 100),
            };
        }

        /// <summary>
        /// Nothing is updated if the transmit fails.
        /// </summary>
        private void ReadMeasurements()
        {
            Measurements measurements;
            if (communication.Transmit("GetMeasurements", out measurements, null))
            {
                this.Temperatures.Outside = measurements.TempOutside;
                this.Temperatures.Transformer = measurements.TempTransformer;
                // Readings of 0.1 or less count as zero. Input voltage is also shown as 0 when no
                // frequency is present.
                InputPower.Voltage = measurements.Frequency > 0.1 ? measurements.InputVoltage : 0.0;
                InputPower.Frequency = measurements.Frequency;
                WeldingPower.Voltage = measurements.OutputVoltage > 0.1 ? measurements.OutputVoltage : 0.0;
                WeldingPower.Current = measurements.OutputCurrent > 0.1 ? measurements.OutputCurrent : 0.0;
                // Power is rounded to a whole number, for example 39.5 V * 20 A = 790. Resistance
                // stays 0 when there is no current, which avoids dividing by zero.
                WeldingPower.Power = Math.Round(WeldingPower.Voltage * WeldingPower.Current);
                WeldingPower.Resistance = WeldingPower.Current != 0 ? WeldingPower.Voltage / WeldingPower.Current : 0;
                NotifyPropertyChanged("Temperatures");
                NotifyPropertyChanged("InputPower");
                NotifyPropertyChanged("WeldingPower");
            }
        }

        /// <summary>
        /// Rebuilds from the full property list each time, so a field switched back on reappears. A
        /// null VerifyWeldFitting keeps both fitting fields.
        /// </summary>
        private void AdjustWeldProperties()
        {
            WeldRecordPropertyNameList = typeof(IZEXNv4Weld).GetProperties().Select(pi => pi.Name).ToList();
            if (!RecordWelding.Location)
            {
                WeldRecordPropertyNameList.Remove("Location");
            }
            if (!RecordWelding.OutputEnergy)
            {
                WeldRecordPropertyNameList.Remove("OutputEnergy");
            }
            if (!Cooling.Cooling)
            {
                WeldRecordPropertyNameList.Remove("CoolingTime");
            }
            if (VerifyWeldFitting?.PowerSourceMessage == false)
            {
                WeldRecordPropertyNameList.Remove("InputPowerSource");
            }
            if (VerifyWeldFitting?.AlignerMessage == false)
            {
                WeldRecordPropertyNameList.Remove("AlignerUsed");
            }
        }

        /// <summary>
        /// Only the options that affect which weld fields are shown trigger a rebuild.
        /// </summary>
        private void DevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Location") || e.PropertyName.Equals("OutputEnergy") || e.PropertyName.Equals("Cooling"))
            {
                AdjustWeldProperties();
            }
        }

        void OnConnectionChanged(object sender, PropertyChangedEventArgs e)
        {
            // Recreates the protocol objects on every reconnect so they use the current Usart.
            if (e != null && e.PropertyName.Equals("Connected") && Connection.Connected)
            {
                protocol = new EthProtocol(Connection.Usart);
                communication = new JsonCommunication(protocol);
            }
        }

        public override void Initialize()
        {
            // The protocol is created even when not connected, so later calls have a communication
            // object.
            protocol = new EthProtocol(Connection.Usart);
            communication = new JsonCommunication(protocol);
            // Device settings are loaded before global settings. Initialized is set only when the
            // device is reachable.
            if (Connection.Connected || Connection.InternalTestConnection)
            {
                Connection.PropertyChanged += OnConnectionChanged;
                LoadDeviceSettings();
                GetGlobalSettings();
                Initialized = true;
            }
        }

        private void EmptyMethod()
        { }

        private void LoadDeviceSettings()
        {
            DeviceSettings settings;
            if (communication.Transmit<DeviceSettings>("GetDeviceSettings", out settings, null))
            {
                AssignDeviceSettings(settings);
                AdjustWeldProperties();
            }
        }

        /// <summary>
        /// Applies settings read from the device or from a file. _savedSettings holds this same
        /// object, so the date fixes below change the saved copy too.
        /// </summary>
        private void AssignDeviceSettings(DeviceSettings settings)
        {
            _savedSettings = settings;

            // Dates before the year 2000 are replaced with the current time.
            settings.CalibDate = settings.CalibDate.Year < 2000 ? DateTime.Now : settings.CalibDate;
            settings.CalibExpirDate = settings.CalibExpirDate.Year < 2000 ? DateTime.Now : settings.CalibExpirDate;
            settings.ProductionDate = settings.ProductionDate.Year < 2000 ? DateTime.Now : settings.ProductionDate;

            // LockPIN 0 means no PIN option. ThreeState.On means the PIN is enabled.
            this.Protection.PinCodeOption = settings.LockPIN != ThreeState.Disabled;
            this.Protection.PinCodeOnOff = settings.LockPIN == ThreeState.On;

            // With a single name, Name1 and Name2 both receive it.
            this.WelderOwner.Name1 = settings.Owner.Names.FirstOrDefault();
            this.WelderOwner.Name2 = settings.Owner.Names.LastOrDefault();
            this.WelderOwner.Address1 = settings.Owner.Address;

            this.WelderManufacturer.Name1 = settings.Manufacturer.Names.FirstOrDefault();
            this.WelderManufacturer.Name2 = settings.Manufacturer.Names.LastOrDefault();
            this.WelderManufacturer.Address1 = settings.Manufacturer.Address;

            // Auto-fill is turned off while the list is cleared and refilled, then turned back on.
            // An operator's name is stored as both Name and Code, and Code is what gets sent back.
            welderOperatorList.AutoFillEmptyList = false;
            welderOperatorList.Clear();
            welderOperatorList.AddRange(settings.Operators.Select(op => new WelderOperator() { Name = op.Name, Code = op.Name }).ToList());
            welderOperatorList.AutoFillEmptyList = true;
            constructionSiteList.AutoFillEmptyList = false;
            constructionSiteList.Clear();
            constructionSiteList.AddRange(settings.Constructions.Select(op => new ConstructionSite() { Name = op.Name, Code = op.Name }).ToList());
            constructionSiteList.AutoFillEmptyList = true;

            WeldingVoltageChangeSpeed = WeldingPower;
            WeldingVoltageChangeSpeed.Speed = (int)settings.ControlSpeed;
            WeldingVoltageChangeSpeed.SpeedList = VoltageChangeSpeed.SpeedList;

            SerialNumber.Number = (int)settings.Number;
            SerialNumber.Format = settings.Format;

            CalibrationDates.Date = settings.CalibDate;
            CalibrationDates.ValidityDate = settings.CalibExpirDate;

            ((WelderSerialNumber)SerialNumber).ManufactureDate = settings.ProductionDate;

            // The model is matched by display name first. If that fails, it is matched by type
            // byte, which picks the first model in deviceModelAdapter order for that byte.
            var modelRow = DeviceType.DeviceModelList.FirstOrDefault(x => x.Value == settings.Name);
            DeviceType.DeviceModel = modelRow.Key != DeviceModel.NONE ? modelRow.Key : deviceModelAdapter.FirstOrDefault(x => x.Value == (byte)settings.Type).Key;
            // Set directly because DeviceTypeChanged runs only when the model value actually
            // changes.
            RecordWelding.Enabled = DeviceType.DeviceModel.ToString().StartsWith("ZEEN");
            RecordWelding.Traceability = settings.TraceabilityRegistration;
            RecordWelding.InfoText = settings.Rights.Infotext;
            RecordWelding.OutputEnergy = settings.Rights.OutputEnergy;
            Cooling.Cooling = settings.Cooling;
            Cables.Length = settings.CableLength;
            WeldingPowerLimits.MinVoltage = (byte)settings.VoltageRange.Min;
            WeldingPowerLimits.MaxVoltage = (byte)settings.VoltageRange.Max;
            WeldingPowerLimits.MaxCurrent = (byte)settings.CurrentRange.Max;

            // Any Gps value other than 0 counts as GPS available. Location is checked only when it
            // is On.
            this.gpsOnOff = settings.Gps != ThreeState.Disabled;
            this.RecordWelding.Location = settings.Gps == ThreeState.On;
            UpdateRecordWeldingCanConfigure();

            VerifyWeldFitting = New.VerifyWeldFitting();
            VerifyWeldFitting.VerifyWeldFitting = new bool?(settings.FittingTest);
            VerifyWeldFitting.ForcedVerifyWeldFitting = settings.ForcedFittingTest;
            VerifyWeldFitting.PowerSourceMessage = new bool?(settings.Rights.AskSupplyType);
            VerifyWeldFitting.AlignerMessage = new bool?(settings.Rights.AskAligner);
            VerifyWeldFitting.PipeScrapeMessage = settings.Rights.AskScraped;

            Temperatures.OutsideRange = new MinMax<short>() { Min = (short)settings.OutTempRange.Min, Max = (short)settings.OutTempRange.Max };
            LoadCorrections(settings.Corrections);

            WeldingModes = New.WeldingModes();
            WeldingModes.Manually = settings.Rights.Modes.Manual;
            WeldingModes.Scanner = settings.Rights.Modes.Scanner;
            WeldingModes.Barcode = settings.Rights.Modes.Barcode;
            WeldingModes.AsPrevious = settings.Rights.Modes.AsPrevious;
            WelderOperatorList.OperatorSelection = settings.Rights.OperatorSelection;
            WelderOperatorList.OperatorBadge = settings.Rights.OperatorBadge;
            ConstructionSiteList.ConstructionSiteSelection = settings.Rights.ConstructionSelection;
            ConstructionSiteList.ConstructionSiteBadge = settings.Rights.ConstructionBadge;
            CalibrationDates.WeldAfterCalibration = settings.Rights.WeldingAfterCalibration;
            this.WelderDate.CanEditDate = settings.Rights.CanEditDate;
            this.WelderDate.CanEditTime = settings.Rights.CanEditTime;

            // Input power ranges are optional in the device settings. Missing ones leave the
            // current values unchanged.
            if (settings.InputPower != null)
            {
                InputPower.System = settings.InputPower.System;
                InputPower.VoltageRange = settings.InputPower.Voltage;
                InputPower.FrequencyRange = settings.InputPower.Frequency;
            }
        }

        /// <summary>
        /// The date and time are sent before the settings. The weld field list is then rebuilt from
        /// the options just sent.
        /// </summary>
        private void SendAdvancedParameters()
        {
            SendDateTime();
            SendDeviceSettings();
            AdjustWeldProperties();
        }

        /// <summary>
        /// Builds the full settings record for the device and for saved files. deviceModelAdapter
        /// throws if DeviceModel is NONE or a separator.
        /// </summary>
        private DeviceSettings CreateDeviceSettings()
        {
            var settings = new DeviceSettings
            {
                Name = Name,
                Type = (LanvaVo.Device.ZEXNv4.DeviceType)deviceModelAdapter[DeviceType.DeviceModel],
                LockPIN = Protection.PinCodeOnOff ? ThreeState.On : (Protection.PinCodeOption ? ThreeState.Off : ThreeState.Disabled),
                Owner = new Company() { Names = new List<string> { WelderOwner.Name1, WelderOwner.Name2 }, Address = WelderOwner.Address1 },
                Manufacturer = new Company() { Names = new List<string> { WelderManufacturer.Name1, WelderManufacturer.Name2 }, Address = WelderManufacturer.Address1 },
                Operators = welderOperatorList.Select(w => new LanvaVo.Device.ZEXNv4.Operator() { Name = w.Code }).ToList(),
                Constructions = constructionSiteList.Select(w => new LanvaVo.Device.ZEXNv4.Construction() { Name = w.Code }).ToList(),
                ControlSpeed = (PowerControlSpeed)WeldingVoltageChangeSpeed.Speed,
                Number = (uint)SerialNumber.Number,
                Format = SerialNumber.Format,
                CalibDate = CalibrationDates.Date.GetValueOrDefault(),
                CalibExpirDate = CalibrationDates.ValidityDate.GetValueOrDefault(),
                ProductionDate = ((WelderSerialNumber)SerialNumber).ManufactureDate,
                WeldsRegistration = RecordWelding.Enabled,
                TraceabilityRegistration = RecordWelding.Traceability,
                Cooling = Cooling.Cooling,
                CableLength = (float)Cables.Length,
                VoltageRange = new ValueRange<int>() { Min = WeldingPowerLimits.MinVoltage, Max = WeldingPowerLimits.MaxVoltage },
                CurrentRange = new ValueRange<int>() { Min = 0, Max = WeldingPowerLimits.MaxCurrent },
                Gps = RecordWelding.Location ? ThreeState.On : ThreeState.Off,
                FittingTest = VerifyWeldFitting.VerifyWeldFitting.GetValueOrDefault(),
                ForcedFittingTest = VerifyWeldFitting.ForcedVerifyWeldFitting,
                OutTempRange = new ValueRange<int>() { Min = Temperatures.OutsideRange.Min, Max = Temperatures.OutsideRange.Max },
                Corrections = StoreCorrections(),
                Rights = new AccessRights()
                {
                    Modes = new LanvaVo.Device.ZEXNv4.WeldingModes() { Manual = WeldingModes.Manually, Scanner = WeldingModes.Scanner, Barcode = WeldingModes.Barcode, AsPrevious = WeldingModes.AsPrevious },
                    OperatorSelection = WelderOperatorList.OperatorSelection ?? true,
                    OperatorBadge = WelderOperatorList.OperatorBadge ?? false,
                    ConstructionSelection = ConstructionSiteList.ConstructionSiteSelection ?? true,
                    ConstructionBadge = ConstructionSiteList.ConstructionSiteBadge ?? false,
                    WeldingAfterCalibration = CalibrationDates.WeldAfterCalibration ?? true,
                    CanEditDate = this.WelderDate.CanEditDate ?? true,
                    CanEditTime = this.WelderDate.CanEditTime ?? true,
                    Infotext = RecordWelding.InfoText,
                    OutputEnergy = RecordWelding.OutputEnergy,
                    AskSupplyType = VerifyWeldFitting.PowerSourceMessage ?? false,
                    AskAligner = VerifyWeldFitting.AlignerMessage ?? false,
                    AskScraped = VerifyWeldFitting.PipeScrapeMessage,
                },
            };
            // Input power is sent only when the system and both ranges are known.
            if (InputPower.System.HasValue && InputPower.VoltageRange != null && InputPower.FrequencyRange != null)
            {
                settings.InputPower = new MainPower()
                {
                    System = InputPower.System.Value,
                    Voltage = InputPower.VoltageRange,
                    Frequency = InputPower.FrequencyRange,
                };
            }
            return settings;
        }

        private void SendDeviceSettings()
        {
            var settings = CreateDeviceSettings();
            if (communication.Transmit<DeviceSettings>("SetDeviceSettings", settings, null))
            {
                SpyReport(settings);
            }
        }

        /// <summary>
        /// Logs a user activity when the model name or serial number differs from the last saved
        /// settings. Needs _savedSettings, so settings must have been read or loaded first. The
        /// baseline is updated only when a change is logged.
        /// </summary>
        private void SpyReport(DeviceSettings settings)
        {
            var sn = WelderSerialNumber.ToString((int)_savedSettings.Number, _savedSettings.ProductionDate.Year, _savedSettings.Format);
            if (_savedSettings.Name != Name || sn != SerialNumber.Text)
            {
                var text = $"Device {DeviceType.DeviceBrand} sn: {sn} model: {_savedSettings.Name} changed";
                text = sn != SerialNumber.Text ? text + " sn to: " + SerialNumber.Text : text;
                text = _savedSettings.Name != Name ? text + " model to: " + Name : text;
                RemoteFunctions.Current.AddUserActivity(text);
                _savedSettings = settings;
            }
        }

        private void SendDateTime()
        {
            var date = new { Value = this.WelderDate.Now };
            communication.Transmit("SetDateTime", date, null);
        }

        /// <summary>
        /// Replaces each character that has an LCD mapping. Unmapped characters pass through
        /// unchanged, and null or empty input returns an empty string.
        /// </summary>
        private string ConvertToLcd(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return new string(text.Select(s => (char?)TextsResource.LCDConversions.FirstOrDefault(c => c.Unicode == s)?.LCD ?? s).ToArray());
            }
            return string.Empty;
        }

        /// <summary>
        /// Languages are numbered by their order in TextsResource. A text with no translation for a
        /// language gets a null T. Texts are sorted by ID.
        /// </summary>
        public ICollection<Translation> GetTranslations()
        {
            int idx = 0;
            return TextsResource.Languages.Select(l =>
               new Translation
               {
                   Language = new Language() { Index = idx++, Name = l },
                   Texts = TextsResource.Texts.Select(t =>
                   new TextItem
                   {
                       I = t.ID,
                       T = t.Translations.FirstOrDefault(tr => tr.Lang == l)?.Text,
                   }).OrderBy(t => t.I).ToArray(),
               }).ToArray();
        }

        /// <summary>
        /// Packs the first 8 bytes of the glyph into two Int32 values using BitConverter's platform
        /// byte order. ToBytes must return at least 8 bytes.
        /// </summary>
        private static LanvaVo.Device.ZEXNv4.CharDefinition CreateCharDefinition(LanvaVo.View.CharDefinition def)
        {
            var bytes = def.ToBytes();
            return new LanvaVo.Device.ZEXNv4.CharDefinition() { I = def.Id, D = new int[] { BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4) }, };
        }

        /// <summary>
        /// Progress has count = languages + 2 steps. Example: 3 languages gives 0, 20, 40, 60, 80
        /// and 100. If the format fails, translations are skipped but the mappings and glyphs are
        /// still sent.
        /// </summary>
        private void SendTexts()
        {
            var data = GetTranslations();
            int count = data.Count + 2;
            int progress = 0;
            Action updateProgressAction = () => ProgressAction?.Invoke((int)(progress++ / (double)count * 100));
            updateProgressAction();
            var response = communication.Transmit<LanvaVo.Device.ZEXNv4.FormatMemoryData>("FormatMemory", new LanvaVo.Device.ZEXNv4.FormatMemoryData() { Mode = FormatMode.Translations }, null);
            if (response)
            {
                foreach (var translation in data)
                {
                    updateProgressAction();
                    communication.Transmit<Translation>("AddTranslation", translation, null);
                    // Waits between translations before sending the next one.
                    System.Threading.Thread.Sleep(300);
                }
            }
            communication.Transmit("SetLcdUnicodeMappings", new { this.TextsResource.LCDConversions }, null);
            updateProgressAction();
            communication.Transmit<LangsCharsDefinition>("LangCharsDefinition", new LangsCharsDefinition()
            {
                D = data.Select(t => new LangCharsDefinition()
                {
                    L = t.Language,
                    D = this.TextsResource.CharsMaps.FirstOrDefault(m => m.Lang == t.Language.Name)?.Data?.Select(CreateCharDefinition).ToArray(),
                }).ToArray()
            }, null);
            updateProgressAction();
        }

        public void SendTraceability()
        {
            communication.Transmit("SetTraceability", new { this.TraceabilityDataBase.Manufacturers }, null);
        }

        private void GetGlobalSettings()
        {
            GlobalSettings settings;
            if (communication.Transmit("GetGlobalSettings", out settings, null))
            {
                AssignGlobalSettings(settings);
            }
        }

        private void AssignGlobalSettings(GlobalSettings settings)
        {
            RecordWelding.Capacity = (int)settings.WeldsMemoryCapacity;
            RecordWelding.UsedSpace = (int)settings.WeldsMemoryUsage;
            SoftwareVersion = new Version(settings.Firmware.Major, settings.Firmware.Minor, settings.Firmware.Patch, settings.Firmware.Build);
        }

        private GlobalSettings CreateGlobalSettings()
        {
            return new GlobalSettings
            {
                WeldsMemoryCapacity = (uint)RecordWelding.Capacity,
                WeldsMemoryUsage = (uint)RecordWelding.UsedSpace,
                Firmware = new EmbeddedVersion() { Major = SoftwareVersion.Major, Minor = SoftwareVersion.Minor, Patch = SoftwareVersion.Build, Build = SoftwareVersion.Revision },
            };
        }

        /// <summary>
        /// Increase and decrease only add to the queue. The direction is not recorded here. A
        /// requested-voltage change is queued only while calibration is active.
        /// </summary>
        private void EnqueueCorrectionUpdate(DeviceAction deviceAction)
        {
            switch (deviceAction)
            {
                case DeviceAction.IncreaseInputVoltageCorrection:
                case DeviceAction.DecreaseInputVoltageCorrection:
                    InputPower.VoltageCorrectionQueue += 1;
                    NotifyPropertyChanged("InputPower");
                    break;
                case DeviceAction.IncreaseWeldingVoltageCorrection:
                case DeviceAction.DecreaseWeldingVoltageCorrection:
                    WeldingPower.VoltageCorrectionQueue += 1;
                    NotifyPropertyChanged("WeldingPower");
                    break;
                case DeviceAction.IncreaseWeldingCurrentCorrection:
                case DeviceAction.DecreaseWeldingCurrentCorrection:
                    WeldingPower.CurrentCorrectionQueue += 1;
                    NotifyPropertyChanged("WeldingPower");
                    break;
                case DeviceAction.IncreaseOutsideTemperatureCorrection:
                case DeviceAction.DecreaseOutsideTemperatureCorrection:
                    Temperatures.OutsideCorrectionQueue += 1;
                    NotifyPropertyChanged("Temperatures");
                    break;
                case DeviceAction.IncreaseTransformerTemperatureCorrection:
                case DeviceAction.DecreaseTransformerTemperatureCorrection:
                    Temperatures.TransformerCorrectionQueue += 1;
                    NotifyPropertyChanged("Temperatures");
                    break;
                case DeviceAction.SetRequestedWeldingVoltage:
                    if (CalibrationMode.Activated)
                    {
                        WeldingPowerSettings.RequestedVoltageCorrectionQueue += 1;
                        NotifyPropertyChanged("WeldingPowerSettings");
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads indexes 0 to UsedSpace - 1. Records that fail to transmit or parse are skipped. An
        /// exception ends the loop, but the records read so far are still kept.
        /// </summary>
        private void DownloadWelds()
        {
            var weldList = new ObservableCollection<object>();
            try
            {
                for (int i = 0; i < RecordWelding.UsedSpace; i++)
                {
                    Weld weld;
                    if (communication.Transmit("GetWeld", new LanvaVo.Device.ZEXNv4.WeldIdx() { WeldIndex = i }, out weld, null))
                    {
                        dynamic newItem = New.Weld();
                        if (WeldsParser<Weld>.TryParse(weld, DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion, dateTimeParser, ref newItem))
                        {
                            weldList.Add(newItem);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            WeldList = weldList;
        }

        /// <summary>
        /// Other extensions only mark the device as initialized. WeldList must already be non-null
        /// for the count.
        /// </summary>
        public void LoadFromFile(string filename)
        {
            if (Path.GetExtension(filename)?.ToLower().Equals(".zee4") ?? false)
            {
                LoadFromJsonFile(filename);
            }
            Initialized = true;
            RecordWelding.UsedSpace = WeldList.Count;
        }

        /// <summary>
        /// The file is ChaCha20-encrypted UTF-8 JSON with global, device and welds members. Global
        /// and device settings are applied first because the weld parser uses SoftwareVersion and
        /// DeviceModel. Any failure leaves WeldList unchanged.
        /// </summary>
        public void LoadFromJsonFile(string filename)
        {
            try
            {
                var file = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(Encoding.UTF8.GetString(new ChaCha20().Decrypt(System.IO.File.ReadAllBytes(filename))));
                AssignGlobalSettings(((Newtonsoft.Json.Linq.JObject)file.global).ToObject<GlobalSettings>());
                AssignDeviceSettings(((Newtonsoft.Json.Linq.JObject)file.device).ToObject<DeviceSettings>());
                var weldList = new ObservableCollection<object>();
                foreach (dynamic weld in file.welds)
                {
                    dynamic newItem = New.Weld();
                    if (WeldsParser<Weld>.TryParse(((Newtonsoft.Json.Linq.JObject)weld).ToObject<Weld>(
                            new Newtonsoft.Json.JsonSerializer() { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore }),
                        DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion, dateTimeParser, ref newItem))
                    {
                        weldList.Add(newItem);
                    }
                }
                WeldList = weldList;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each item in WeldList must convert to IZEXNv4Weld, or the conversion throws.
        /// </summary>
        private List<Weld> CreateWeldsList()
        {
            var welds = new List<Weld>();
            foreach (dynamic weldNew in WeldList)
            {
                IZEXNv4Weld weld = weldNew;
                welds.Add(weld._Weld);
            }
            return welds;
        }

        /// <summary>
        /// Writes the same global, device and welds layout that LoadFromJsonFile reads. A failure
        /// is thrown to the caller, as the other families' SaveToFile does.
        /// </summary>
        private void SaveWelds(string fileName)
        {
            var fileString = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                global = CreateGlobalSettings(),
                device = CreateDeviceSettings(),
                welds = CreateWeldsList(),
            });
            System.IO.File.WriteAllBytes(fileName, new ChaCha20().Encrypt(Encoding.UTF8.GetBytes(fileString)));
        }
    }
}
