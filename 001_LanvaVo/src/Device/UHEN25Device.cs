/*
 * A butt-welder device class for the UHEN25 brand. The constructor maps each DeviceAction to a
 * handler and sets the fixed device description: model, protection options, weld-recording limits
 * and serial-number format. It also builds the list of weld record property names from IUhen25Weld
 * by reflection. A change to RecordWelding.Location rebuilds that list, adding or dropping the
 * "Location" name. Initialize reads the basic settings and marks the device ready, but only when
 * the connection is up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;

namespace LanvaVo.Device
{
    public class UHEN25Device : DoczolowaDevice
    {
        /// <summary>
        /// The shape of one weld record. Its property names, read by reflection, become
        /// WeldRecordPropertyNameList, so adding or removing a property here changes that list.
        /// </summary>
        public interface IUhen25Weld
        {
            int Number { get; set; }
            DateTime Date { get; set; }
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
            /// <summary>
            /// DnII and EnII are nullable while SdrII is not, so a record may lack a second
            /// diameter or wall value but still carries a second SDR value.
            /// </summary>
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

        }

        private readonly IDateTimeParser dateTimeParser;

        public UHEN25Device(IDateTimeParser dateTimeParser)
            : base(dateTimeParser)
        {
            // Each action dispatches to its handler. All correction up/down actions go through
            // EnqueueCorrectionUpdate with an action value. The SaveWelds lambda reads
            // WeldsFile.FileName when it runs, not when the dictionary is built.
            Actions = new Dictionary<DeviceAction, Action>
                {
                    { DeviceAction.Initialize, Initialize },
                    { DeviceAction.ReadBasicParameters,     PobierzUstawieniaPodstawowe},
                    { DeviceAction.WriteBasicParameters,    WyslijUstawieniaPodstawowe },
                    { DeviceAction.WriteAdvancedParameters, WyslijUstZaawansowane },
                    { DeviceAction.FormatMemory,            FormatPamieciZgrzewow },
                    { DeviceAction.LoadWelds,               LoadFromFileTool},
                    { DeviceAction.SaveWelds,               () => SaveToFile(WeldsFile.FileName) },
                    { DeviceAction.DownloadWelds,           PobierzZgrzewy },
                    { DeviceAction.WriteCorrections,        WriteCorrections },
                    { DeviceAction.ReadMeasurements,        ReadMeasurements },
                    { DeviceAction.IncreaseInputVoltageCorrection,              () => EnqueueCorrectionUpdate(DeviceAction.IncreaseInputVoltageCorrection) },
                    { DeviceAction.DecreaseInputVoltageCorrection,              () => EnqueueCorrectionUpdate(DeviceAction.DecreaseInputVoltageCorrection) },
                    { DeviceAction.IncreaseBatteryVoltageCorrection,            () => EnqueueCorrectionUpdate(DeviceAction.IncreaseBatteryVoltageCorrection) },
                    { DeviceAction.DecreaseBatteryVoltageCorrection,            () => EnqueueCorrectionUpdate(DeviceAction.DecreaseBatteryVoltageCorrection) },
                    { DeviceAction.IncreaseHotPlateTemperatureCorrection,       () => EnqueueCorrectionUpdate(DeviceAction.IncreaseHotPlateTemperatureCorrection) },
                    { DeviceAction.DecreaseHotPlateTemperatureCorrection,       () => EnqueueCorrectionUpdate(DeviceAction.DecreaseHotPlateTemperatureCorrection) },
                    { DeviceAction.IncreaseOutsideTemperatureCorrection,        () => EnqueueCorrectionUpdate(DeviceAction.DecreaseOutsideTemperatureCorrection) },
                    { DeviceAction.DecreaseOutsideTemperatureCorrection,        () => EnqueueCorrectionUpdate(DeviceAction.IncreaseOutsideTemperatureCorrection) },
                    { DeviceAction.IncreasePressureCorrection,                  () => EnqueueCorrectionUpdate(DeviceAction.IncreasePressureCorrection) },
                    { DeviceAction.DecreasePressureCorrection,                  () => EnqueueCorrectionUpdate(DeviceAction.DecreasePressureCorrection) },
                };

            CalibrationDates = null;

            // The model list holds a single entry, so UHEN25_PLUS is the only model offered,
            // labelled with its GetDescription text.
            DeviceType = new DeviceType()
            {
                DeviceBrand = DeviceBrand.UHEN25,
                DeviceModel = DeviceModel.UHEN25_PLUS,
                DeviceModelList = new Dictionary<DeviceModel, string>
                {
                    { DeviceModel.UHEN25_PLUS, DeviceModel.UHEN25_PLUS.GetDescription() }
                },
            };

            // Offers the PIN code option but starts with the PIN switched off, and marks
            // protection as not configurable.
            Protection = New.Protection();
            Protection.CanConfigure = false;
            Protection.PinCodeOption = true;
            Protection.PinCodeOnOff = false;

            // Recording starts empty (UsedSpace 0 of 2000). CanConfigure names only Location,
            // which matches the handler below that reacts only to that property.
            var recordWelding = new RecordWelding
            {
                Enabled = true,
                Capacity = 2000,
                UsedSpace = 0,
                WeatherCondition = true,
                AreaProtection = true,
                Traceability = false,
                Location = true,
                CanConfigure = new List<string>() { nameof(Location) }
            };

            // The handler is attached before the object is assigned, so later changes to Location
            // keep the property name list in step.
            recordWelding.PropertyChanged += RecordWeldingPropertyChanged;
            RecordWelding = recordWelding;

            SerialNumber = new WelderSerialNumber(new List<string>() { "{NF}/{RP:2}" });
            Temperatures.OutsideCorrectionIncrement = -1;

            // Location starts enabled, so the initial list includes every IUhen25Weld property,
            // Location among them.
            WeldRecordPropertyNameList = typeof(IUhen25Weld).GetProperties().Select(pi => pi.Name).ToList();
            
            // Throws ArgumentNullException when no parser is supplied.
            this.dateTimeParser = dateTimeParser ?? throw new ArgumentNullException(nameof(dateTimeParser));
            
        }

        /// <summary>
        /// The list is rebuilt from the full interface before any removal, so toggling works both
        /// ways without duplicates. For example, setting Location to false gives the full list
        /// minus "Location", and setting it back to true gives the full list again.
        /// </summary>
        private void RecordWeldingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // nameof(Location) yields "Location", the name of the RecordWelding flag. Changes to
            // any other property leave the list unchanged.
            if (e.PropertyName.Equals(nameof(Location)))
            {
                WeldRecordPropertyNameList = typeof(IUhen25Weld).GetProperties().Select(pi => pi.Name).ToList();

                if (!RecordWelding.Location)
                    WeldRecordPropertyNameList.Remove(nameof(Location));
            }
        }

        /// <summary>
        /// When the connection is down nothing is read and Initialized keeps its current value.
        /// </summary>
        public override void Initialize()
        {
            if (this.Connection.Connected)
            {
                this.PobierzUstawieniaPodstawowe();
                this.Initialized = true;
            }
        }
    }
}
