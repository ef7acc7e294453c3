/*
 * Builds a ZEXN4000 welding device in a known default state before any communication takes place.
 * It resolves shared services from the service locator and fills a table that maps each
 * DeviceAction to the method that performs it. It then creates the device's parameter groups with
 * zeroed measurements, lists of allowed values and starting corrections. Two PropertyChanged
 * subscriptions are made only after their objects are fully set up, so the handlers react to later
 * edits and not to these initial values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Practices.ServiceLocation;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Tools;
using LanvaVo.Tools.Parsers;

namespace LanvaVo.Device
{
    public partial class ZEXN4000Device : DeviceBase
    {
        public ZEXN4000Device(IDateTimeParser dateTimeParser)
        {
            // Points the shared parser-selection hook at this device's SelectParser method, so
            // weld parsing picks its parser through this device.
            WeldsParser.SelectParser = SelectParser;
            // ServiceLocator.Current must be configured before a device is constructed, because
            // both this lookup and the traceability lookup below depend on it.
            _accessControl = ServiceLocator.Current.GetInstance<AccessControl>();

            // Both lists are capped at 10 entries and are exposed later through
            // ConstructionSiteList and WelderOperatorList.
            _constructionSiteList = new LimitedConstructionSiteList { MaxCount = 10 };
            _welderOperatorList = new LimitedWelderOperatorList { MaxCount = 10 };
            _otherSettings = New.OtherSettings();

            _savedSettings = New.SavedSettings();
            // Callers run a device operation by looking up its DeviceAction here. A collection
            // initializer throws on a repeated key, so each action may appear only once. SaveWelds
            // reads WeldsFile.FileName when the action runs, not now, which is why it can be
            // listed before WeldsFile is created at the end of the constructor.
            Actions = new Dictionary<DeviceAction, Action>
            {
                { DeviceAction.Initialize, Initialize },
                { DeviceAction.ReadBasicParameters, PobierzUstawieniaPodstawowe },
                { DeviceAction.WriteBasicParameters, WyslijUstawieniaPodstawowe },
                { DeviceAction.WriteAdvancedParameters, WyslijUstawieniaZaawansowane },
                { DeviceAction.FormatMemory, FormatPamieciZgrzewow },
                { DeviceAction.WriteTraceability, WyslijTraceability },
                { DeviceAction.CalibrationStart, StartKalibracja },
                { DeviceAction.CalibrationStop, StopKalibracja },
                { DeviceAction.WriteCorrections, () => WriteCorrections() },
                { DeviceAction.ReadMeasurements, ReadMeasurements },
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
                { DeviceAction.DownloadWelds, DownloadWelds },
                { DeviceAction.SaveWelds, () => SaveToFile(WeldsFile.FileName) },
                { DeviceAction.LoadWelds, LoadFromFileTool },
                { DeviceAction.ProgramBluetooth, ProgramujBluetooth }
            };

            WelderManufacturer = New.Manufacturer();
            Battery = New.Battery();
            // The battery starts as not mounted but configurable, with no voltage reading (null
            // rather than 0).
            Battery.Mounted = false;
            Battery.CanConfigure = true;
            Battery.Voltage = null;

            CalibrationDates = New.CalibrationDates();
            CalibrationMode = new DeviceCalibrationMode();
            CalibrationMode.Activated = false;
            Cooling = New.Cooling();
            Cooling.Cooling = false;
            Cables = New.Cables();
            // Keys are exact double values, so a Length must equal one of these keys exactly (for
            // example 4.0) to match an entry in the list.
            Cables.LengthList = new Dictionary<double, string>
            {
                { 2.0, "2 m" },
                { 2.5, "2,5 m" },
                { 3.0, "3 m" },
                { 3.5, "3.5 m" },
                { 4.0, "4 m" },
                { 4.5, "4.5 m" },
                { 5.0, "5 m" },
                { 5.5, "5.5 m" },
                { 6.0, "6 m" }
            };
            // The default of 4.0 is one of the keys above, so the starting length has a matching
            // entry.
            Cables.Length = 4.0;
            ConstructionSiteList = _constructionSiteList;

            // ZEEN_5000_IXNORO shares code 5 with ZEEN_5000, so this map is not one-to-one and
            // cannot be inverted into a dictionary from code to model without a duplicate key.
            DeviceModelAdapter = new Dictionary<DeviceModel, byte>
            {
                { DeviceModel.ZERN_1500, 0 },
                { DeviceModel.ZEEN_1500, 1 },
                { DeviceModel.ZERN_4000, 2 },
                { DeviceModel.ZEEN_4000, 3 },
                { DeviceModel.ZERN_5000, 4 },
                { DeviceModel.ZEEN_5000, 5 },
                { DeviceModel.ZERN_4000_PLUS, 6 },
                { DeviceModel.ZEEN_4000_PLUS, 7 },
                { DeviceModel.ZEEN_5000_IXNORO, 5 }
            };

            // The model starts as NONE; DeviceModelList holds the models that can be chosen, each
            // paired with the text from GetDescription.
            DeviceType = new DeviceType
            {
                DeviceBrand = DeviceBrand.ZEXN4000,
                DeviceModel = DeviceModel.NONE,
                DeviceModelList = new Dictionary<DeviceModel, string>
                {
                    { DeviceModel.ZERN_1500, DeviceModel.ZERN_1500.GetDescription() },
                    { DeviceModel.ZEEN_1500, DeviceModel.ZEEN_1500.GetDescription() },
                    { DeviceModel.ZERN_4000, DeviceModel.ZERN_4000.GetDescription() },
                    { DeviceModel.ZEEN_4000, DeviceModel.ZEEN_4000.GetDescription() },
                    { DeviceModel.ZERN_4000_PLUS, DeviceModel.ZERN_4000_PLUS.GetDescription() },
                    { DeviceModel.ZEEN_4000_PLUS, DeviceModel.ZEEN_4000_PLUS.GetDescription() },
                    { DeviceModel.ZERN_5000, DeviceModel.ZERN_5000.GetDescription() },
                    { DeviceModel.ZEEN_5000, DeviceModel.ZEEN_5000.GetDescription() },
                    { DeviceModel.ZEEN_5000_IXNORO, DeviceModel.ZEEN_5000_IXNORO.GetDescription() }
                }
            };
            // The handler is attached after the object initializer has finished, so setting
            // DeviceModel to NONE above does not trigger DeviceTypeChanged.
            DeviceType.PropertyChanged += DeviceTypeChanged;

            ErrorDescription = new Dictionary<int, string>();

            InputPower = New.InputPower();
            InputPower.Voltage = 0.0;
            InputPower.VoltageCorrectionQueue = 0;
            InputPower.Frequency = 0.0;
            // InputPowerFilter is assigned from InputPower and then given its own filter value and
            // the shared filter list from PowerFilter.
            InputPowerFilter = InputPower;
            InputPowerFilter.Filter = 0;
            InputPowerFilter.FilterList = PowerFilter.FilterList;

            // PIN protection is offered as an option (PinCodeOption) but switched off by default.
            Protection = New.Protection();
            Protection.CanConfigure = true;
            Protection.PinCodeOption = true;
            Protection.PinCodeOnOff = false;

            // Every weld-record field starts enabled. As with DeviceType, the change handler is
            // attached only after these values are set.
            RecordWelding = new RecordWelding
            {
                WeatherCondition = true,
                AreaProtection = true,
                Location = true,
                Traceability = true,
                Operator = true,
                Construction = true
            };
            RecordWelding.PropertyChanged += RecordWeldingPropertyChanged;

            // The serial number gets two format templates, which are passed in as they stand.
            SerialNumber = new WelderSerialNumber(new List<string> { "{NF}/{RP:2}", "{NF:4}/{RP:4}" });
            SoftwareVersion = new Version();
            // The handler is attached after SoftwareVersion is assigned, so any notification from
            // that assignment happens before the handler exists. Because it listens to the
            // device's own PropertyChanged, it receives changes to every device property.
            PropertyChanged += SoftwareVersionChanged;

            Temperatures = New.Temperatures();
            Temperatures.Outside = 0.0;
            // The outside and transformer temperatures use the same starting correction, step and
            // empty queue.
            Temperatures.OutsideCorrection = 49;
            Temperatures.OutsideCorrectionIncrement = -1;
            Temperatures.OutsideCorrectionQueue = 0;

            Temperatures.Transformer = 0.0;
            Temperatures.TransformerCorrection = 49;
            Temperatures.TransformerCorrectionIncrement = -1;
            Temperatures.TransformerCorrectionQueue = 0;

            TraceabilityDataBase = ServiceLocator.Current.GetInstance<ITraceabilityDataBase>();

            WeldingPower = New.WeldingPower();
            // WeldingPowerSettings and WeldingPowerLimits are both assigned from the WeldingPower
            // just created; the requested voltage then defaults to 39.0.
            WeldingPowerSettings = WeldingPower;
            WeldingPowerLimits = WeldingPower;
            WeldingPowerSettings.RequestedVoltage = 39.0;
            WeldingPowerSettings.RequestedVoltageCorrectionQueue = 0;
            WeldingPower.Voltage = 0.0;
            WeldingPower.VoltageCorrectionQueue = 0;
            WeldingPower.Current = 0.0;
            WeldingPower.CurrentCorrectionQueue = 0;
            WeldingPower.Resistance = 0.0;
            WeldingPower.Power = 0.0;

            // Total memory is 8192 + 4 = 8196, and free memory starts at 0.
            WelderMemory = new WelderMemory
            {
                Total = 8192 + 4,
                Free = 0
            };

            WelderOwner = New.WelderOwner();
            WelderOwner.Name1 = string.Empty;
            WelderOwner.Name2 = string.Empty;
            WelderOwner.Address1 = string.Empty;
            WelderOperatorList = _welderOperatorList;

            // Collects the property names of IZexn4000Weld by reflection. On an interface type,
            // GetProperties returns only the properties declared on that interface, not those it
            // inherits from other interfaces.
            WeldRecordPropertyNameList = typeof(IZexn4000Weld)
                .GetProperties()
                .Select(pi => pi.Name)
                .ToList();

            WeldsFile = New.WeldsFile();
            // Weld files saved or loaded through the SaveWelds and LoadWelds actions use the .nzg
            // extension.
            WeldsFile.FileExt = ".nzg";
            this.dateTimeParser = dateTimeParser;
        }
    }
}
