/*
 * Sets up a ZHSN butt-welding device on top of DoczolowaDevice. The constructor maps each
 * supported DeviceAction to a handler, fixes the device type and capability objects, and stores
 * the property names of the IZHSNWeld record. Each correction increase and decrease action is
 * routed through EnqueueCorrectionUpdate with the action itself, rather than acting at once.
 * Initialize reads the basic settings only while connected. IZHSNWeld describes the fields of one
 * weld record for this model.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

using LanvaVo.Device.Parameters;
using LanvaVo.Services;

namespace LanvaVo.Device
{
    public class ZHSNDevice : DoczolowaDevice
    {

        #region Konstruktor i właściwości   
        public ZHSNDevice(Tools.Parsers.IDateTimeParser dateTimeParser) : base(dateTimeParser)
        {
            // The dispatch table for this device: an action looks up its handler here, and an
            // action missing from the map has no handler in it. The SaveWelds lambda reads
            // WeldsFile.FileName only when it is invoked, so it uses the name current at that
            // time.
            Actions = new Dictionary<DeviceAction, Action>
            {
                { DeviceAction.Initialize, Initialize},
                { DeviceAction.ReadBasicParameters, PobierzUstawieniaPodstawowe},
                { DeviceAction.WriteBasicParameters, WyslijUstawieniaPodstawowe},
                { DeviceAction.WriteAdvancedParameters, WyslijUstZaawansowane},
                { DeviceAction.FormatMemory, FormatPamieciZgrzewow},
                { DeviceAction.SaveWelds, () => SaveToFile(WeldsFile.FileName) },
                { DeviceAction.LoadWelds, LoadFromFileTool},
                { DeviceAction.DownloadWelds, PobierzZgrzewy},
                { DeviceAction.WriteCorrections, WriteCorrections},
                { DeviceAction.ReadMeasurements, ReadMeasurements},
                { DeviceAction.IncreaseInputVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseInputVoltageCorrection)},
                { DeviceAction.DecreaseInputVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseInputVoltageCorrection)},
                { DeviceAction.IncreaseBatteryVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseBatteryVoltageCorrection)},
                { DeviceAction.DecreaseBatteryVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseBatteryVoltageCorrection)},
                { DeviceAction.IncreaseHotPlateTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseHotPlateTemperatureCorrection)},
                { DeviceAction.DecreaseHotPlateTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseHotPlateTemperatureCorrection)},
                { DeviceAction.IncreaseOutsideTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseOutsideTemperatureCorrection)},
                { DeviceAction.DecreaseOutsideTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseOutsideTemperatureCorrection)},
                { DeviceAction.IncreasePressureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreasePressureCorrection)},
                { DeviceAction.DecreasePressureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreasePressureCorrection)}
            };
            // Only one model is listed, with its text taken from GetDescription.
            DeviceType = new DeviceType
            {
                DeviceBrand = DeviceBrand.ZHSN,
                DeviceModel = DeviceModel.ZHSN,
                DeviceModelList = new Dictionary<DeviceModel, string> { { DeviceModel.ZHSN, DeviceModel.ZHSN.GetDescription() } }
            };

            // The drain valve is reported as installed. Protection cannot be configured, but a PIN
            // code option is offered and starts switched off.
            ManualDrainValve = New.ManualDrainValve();
            ManualDrainValve.Installed = true;
            Protection = New.Protection();
            Protection.CanConfigure = false;
            Protection.PinCodeOption = true;
            Protection.PinCodeOnOff = false;
            // Weld recording is on, with room for 2000 records. Only the Enabled setting is listed
            // as configurable, and the extra record options (weather, area protection,
            // traceability, location) are off.
            RecordWelding = new RecordWelding
            {
                Enabled = true,
                Capacity = 2000,
                UsedSpace = 0,
                WeatherCondition = false,
                AreaProtection = false,
                Traceability = false,
                Location = false,
                CanConfigure = new List<string> { "Enabled" }
            };
            // The serial number uses a single format pattern, passed to WelderSerialNumber as it
            // stands.
            SerialNumber = new WelderSerialNumber(new List<string>() { "{NF}/{RP:2}" });

            // This model sets the outside temperature correction increment to -1 after the base
            // constructor has run.
            Temperatures.OutsideCorrectionIncrement = -1;

            // Column names come from reflection over the record interface. Type.GetProperties does
            // not promise any order, so code that depends on column order should not rely on this
            // list.
            WeldRecordPropertyNameList = typeof(IZHSNWeld).GetProperties().Select(pi => pi.Name).ToList();
        }


        #endregion Konstruktor i wlasciwosci

        #region Metody

        public override void Initialize()
        {
            // Initialized is set only after the settings read returns. If that read throws, or
            // there is no connection, the device stays uninitialized.
            if (Connection.Connected)
            {
                PobierzUstawieniaPodstawowe();   
                Initialized = true;             
            }            
        }
        #endregion Metody

        #region Interfejsy
        /// <summary>
        /// Dn, En and SDR are combined display strings beside their per-side numeric values. DnII
        /// and EnII are nullable, while SdrII is not.
        /// </summary>
        public interface IZHSNWeld
        {
            int Number { get; set; }
            DateTime Date { get; set; }
            string Material { get; set; }
            string Norm { get; set; }
            string Operator { get; set; }
            string ConstructionSite { get; set; }
            bool CalibrationValidity { get; set; }
            int ErrorCode { get; set; }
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
            string ElementType { get; set; }
        }
        #endregion Interfejsy
    }
}
