/*
 * Sets up a ZEXN800 welder device in its default state. It hands the welds parser a
 * parser-selection method on this device, subscribes to access-control and property changes, and
 * maps each DeviceAction to the method that runs it. It then fills every parameter group with
 * starting values and fixed lookup tables. Other code runs an operation by looking up its
 * DeviceAction in Actions. Each correction and requested-voltage action goes through
 * EnqueueCorrectionUpdate with its own action as the key. The dateTimeParser argument is
 * null-checked only at the end, so a null argument throws after the handlers are already attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using Microsoft.Practices.ServiceLocation;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using System.Windows;
using LanvaVo.Resources;

namespace LanvaVo.Device
{
    public partial class ZEXN800Device : DeviceBase, ITextDevice, IProgressAction
    {
        public ZEXN800Device(IDateTimeParser dateTimeParser)
        {
            // Gives the welds parser this instance's SelectParser method, so the parser's choice
            // of parser is made by this device.
            WeldsParser.SelectParser = this.SelectParser;
            _accessControl = ServiceLocator.Current.GetInstance<AccessControl>();
            // Subscribed before any other setup, so OnAccessControlChanged can react to later
            // access changes; the admin check further down only covers the state at construction
            // time.
            _accessControl.PropertyChanged += OnAccessControlChanged;

            // The table of what each DeviceAction runs. ReadLog runs the log read and then the
            // statistics read, in that order. SaveWelds reads WeldsFile.FileName only when the
            // action is invoked, so the WeldsFile created at the end of the constructor is
            // available by then.
            this.Actions = new Dictionary<DeviceAction, Action>()
            {
                [DeviceAction.Initialize] = Initialize,
                [DeviceAction.ReadBasicParameters] = PobierzUstawieniaPodstawowe,
                [DeviceAction.WriteBasicParameters] = WyslijUstawieniaPodstawowe,
                [DeviceAction.WriteAdvancedParameters] = WyslijUstawieniaZaawansowane,
                [DeviceAction.FormatMemory] = FormatPamieciZgrzewow,
                [DeviceAction.WriteTraceability] = WriteTraceability,
                [DeviceAction.WriteTexts] = WriteTexts,
                [DeviceAction.CalibrationStart] = StartKalibracja,
                [DeviceAction.CalibrationStop] = StopKalibracja,
                [DeviceAction.ReadLog] = () => { ReadLog(); PobierzStatystyki(); },
                [DeviceAction.WriteCorrections] = WriteCorrections,
                [DeviceAction.ReadMeasurements] = ReadMeasurements,
                [DeviceAction.IncreaseInputVoltageCorrection] = () => { EnqueueCorrectionUpdate(DeviceAction.IncreaseInputVoltageCorrection); },
                [DeviceAction.DecreaseInputVoltageCorrection] = () => { EnqueueCorrectionUpdate(DeviceAction.DecreaseInputVoltageCorrection); },
                [DeviceAction.IncreaseWeldingVoltageCorrection] = () => { EnqueueCorrectionUpdate(DeviceAction.IncreaseWeldingVoltageCorrection); },
                [DeviceAction.DecreaseWeldingVoltageCorrection] = () => { EnqueueCorrectionUpdate(DeviceAction.DecreaseWeldingVoltageCorrection); },
                [DeviceAction.IncreaseWeldingCurrentCorrection] = () => { EnqueueCorrectionUpdate(DeviceAction.IncreaseWeldingCurrentCorrection); },
                [DeviceAction.DecreaseWeldingCurrentCorrection] = () => { EnqueueCorrectionUpdate(DeviceAction.DecreaseWeldingCurrentCorrection); },
                [DeviceAction.IncreaseOutsideTemperatureCorrection] = () => { EnqueueCorrectionUpdate(DeviceAction.IncreaseOutsideTemperatureCorrection); },
                [DeviceAction.DecreaseOutsideTemperatureCorrection] = () => { EnqueueCorrectionUpdate(DeviceAction.DecreaseOutsideTemperatureCorrection); },
                [DeviceAction.IncreaseTransformerTemperatureCorrection] = () => { EnqueueCorrectionUpdate(DeviceAction.IncreaseTransformerTemperatureCorrection); },
                [DeviceAction.DecreaseTransformerTemperatureCorrection] = () => { EnqueueCorrectionUpdate(DeviceAction.DecreaseTransformerTemperatureCorrection); },
                [DeviceAction.SetRequestedWeldingVoltage] = () => { EnqueueCorrectionUpdate(DeviceAction.SetRequestedWeldingVoltage); },
                [DeviceAction.DownloadWelds] = DownloadWelds,
                [DeviceAction.SaveWelds] = () => { SaveToFile(this.WeldsFile.FileName); },
                [DeviceAction.FirmwareUpgrade] = () => { FirmwareUpgrade(); },
            };
            _otherSettings = New.OtherSettings();
            _otherSettings.Akumulator = false;
            _savedSettings = New.SavedSettings();
            Cables = New.Cables();
            // Keys are cable lengths in metres and values are the labels shown for them.
            Cables.LengthList = new Dictionary<double, string>
            {
                {2, "2 m"},
                {2.5, "2,5 m"},
                {3, "3 m"},
                {3.5, "3.5 m"},
                {4, "4 m"},
                {4.5, "4.5 m"},
                {5, "5 m"},
                {5.5, "5.5 m"},
                {6, "6 m"}
            };
            // The default length 3 is one of the keys above.
            Cables.Length = 3d;
            CalibrationDates = New.Calibration();
            CalibrationMode = new DeviceCalibrationMode()
            {
                Activated = false,
            };

            // Exposes the backing construction-site list through the public property.
            ConstructionSiteList = _constructionSiteList;

            Cooling = New.Cooling();
            Cooling.Cooling = false;

            // Model-to-byte codes sent to the machine; the IXNORO variants share the codes of
            // their base models (ZEEN_800_IXNORO and ZEEN_800 both map to 0x01), so the byte
            // alone does not tell them apart.
            DeviceModelAdapter = new Dictionary<DeviceModel, byte>
            {
                [DeviceModel.ZERN_800] = 0x00,
                [DeviceModel.ZEEN_800] = 0x01,
                [DeviceModel.ZERN_2000] = 0x02,
                [DeviceModel.ZEEN_2000] = 0x03,
                [DeviceModel.ZERN_3000] = 0x04,
                [DeviceModel.ZEEN_3000] = 0x05,
                [DeviceModel.ZEEN_800_IXNORO] = 0x01,
                [DeviceModel.ZERN_800_IXNORO] = 0x00
            };
            // The model starts as NONE, which is not in DeviceModelList, so no model counts as
            // selected until one is set.
            DeviceType = new DeviceType
            {
                DeviceBrand = DeviceBrand.ZEXN800,
                DeviceModel = DeviceModel.NONE,
                DeviceModelList = new Dictionary<DeviceModel, String>
                 {
                    {DeviceModel.ZERN_800,DeviceModel.ZERN_800.GetDescription()},
                    {DeviceModel.ZEEN_800,DeviceModel.ZEEN_800.GetDescription()},
                    {DeviceModel.ZERN_2000,DeviceModel.ZERN_2000.GetDescription()},
                    {DeviceModel.ZEEN_2000,DeviceModel.ZEEN_2000.GetDescription()},
                    {DeviceModel.ZERN_3000,DeviceModel.ZERN_3000.GetDescription()},
                    {DeviceModel.ZEEN_3000,DeviceModel.ZEEN_3000.GetDescription()},
                    {DeviceModel.ZEEN_800_IXNORO,DeviceModel.ZEEN_800_IXNORO.GetDescription()},
                    {DeviceModel.ZERN_800_IXNORO,DeviceModel.ZERN_800_IXNORO.GetDescription()}
                 }
            };
            ((DeviceType)this.DeviceType).PropertyChanged += DeviceTypeChanged;
            // Only error codes 0x00 to 0x02 have a text; any other code has no entry in this
            // table.
            ErrorDescription = new Dictionary<int, string>
            {
                {0x00, Resources.Lang.MARK_OK},
                {0x01, Resources.Lang.MARK_BREAK_T1},
                {0x02, Resources.Lang.MARK_BREAK_T2}
            };
            // Input voltage and frequency start at zero, and the voltage correction queue starts
            // empty (0).
            InputPower = New.InputPower();
            InputPower.Voltage = 0.0;
            InputPower.VoltageCorrectionQueue = 0;
            InputPower.Frequency = new Nullable<double>(0);
            Protection = New.Protection();
            Protection.CanConfigure = true;
            Protection.PinCodeOption = false;
            Protection.PinCodeOnOff = false;
            RecordWelding = new RecordWelding
            {
                Location = false,
                Traceability = false
            };
            ((RecordWelding)this.RecordWelding).PropertyChanged += DevicePropertyChanged;
            // Two format templates for the serial number are passed to WelderSerialNumber.
            SerialNumber = new WelderSerialNumber(new List<String>
            {
                "{NF}/{RP:2}",
                "{NF:4}/{RP:4}"
            });
            // The parameterless Version is 0.0 until a real version is read.
            SoftwareVersion = new System.Version();
            Statistics = new ZEXN800Statistics();
            Temperatures = New.Temperatures();
            // The outside and transformer sensors start with the same reading, correction,
            // increment and empty queue.
            Temperatures.Outside = new Nullable<double>(0);
            Temperatures.OutsideCorrection = 49.0;
            Temperatures.OutsideCorrectionIncrement = new Nullable<double>(-1.0);
            Temperatures.OutsideCorrectionQueue = 0;
            Temperatures.Transformer = new Nullable<double>(0);
            Temperatures.TransformerCorrection = 49.0;
            Temperatures.TransformerCorrectionIncrement = new Nullable<double>(-1.0);
            Temperatures.TransformerCorrectionQueue = 0;
            // The traceability database is resolved from the service locator, like the access
            // control above.
            TraceabilityDataBase = ServiceLocator.Current.GetInstance<ITraceabilityDataBase>();

            this.WelderMemory = New.WelderMemory();
            this.WelderMemory.Free = new Nullable<int>(0);
            // WelderFlash is created only when the current user is an admin at construction time.
            // For other users it is not assigned here.
            if (AccessControl.Current.IsAdmin)
            {
                WelderFlash = New.WelderFlash();
                WelderFlash.DownloadFlash = new Nullable<bool>(true);
                WelderFlash.UploadFlash = new Nullable<bool>(true);
            }

            WelderOwner = New.WelderOwner();
            WelderOwner.Name1 = string.Empty;
            WelderOwner.Name2 = string.Empty;
            WelderOwner.Address1 = string.Empty;
            WelderOperatorList = _welderOperatorList;
            WeldingPower = New.WeldingPower();
            // The limits and the settings are both set from the same WeldingPower object rather
            // than from separate ones. The lines below set its starting values through these
            // names.
            WeldingPowerLimits = WeldingPower;
            WeldingPowerSettings = WeldingPower;
            // The requested welding voltage defaults to 40, with no correction pending.
            WeldingPowerSettings.RequestedVoltage = 40;
            WeldingPowerSettings.RequestedVoltageCorrectionQueue = 0;
            WeldingPower.Voltage = 0;
            WeldingPower.VoltageCorrectionQueue = 0;
            WeldingPower.Current = 0;
            WeldingPower.CurrentCorrectionQueue = 0;
            WeldingPower.Resistance = new Nullable<double>(0);
            WeldingPower.Power = new Nullable<double>(0);
            // Collects the names of the public properties declared on IZexn800Weld. GetProperties
            // on an interface does not return properties inherited from its base interfaces.
            WeldRecordPropertyNameList = typeof(IZexn800Weld)
                .GetProperties().Select(pi => pi.Name).ToList();

            WeldsFile = New.WeldsFile();
            // The extension includes the leading dot.
            WeldsFile.FileExt = ".nzg";

            // Checked last, so every earlier assignment and subscription has already happened when
            // a null parser throws.
            this.dateTimeParser = dateTimeParser ?? throw new ArgumentNullException(nameof(dateTimeParser));
        }
    }
}
