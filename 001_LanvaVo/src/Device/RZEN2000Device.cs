/*
 * Defines the RZEN2000 welder model on top of DoczolowaDevice. The constructor maps each
 * DeviceAction to a handler and fills in fixed capabilities: type, serial-number formats,
 * protection, weld recording and the correction step. It also stores the parser and derives the
 * weld record field names from IRzen2000Weld by reflection. Initialize reads basic settings only
 * when the connection is up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
namespace LanvaVo.Device;

public class RZEN2000Device : DoczolowaDevice
{
    private readonly IDateTimeParser dateTimeParser;
    /// <summary>
    /// Dictionary.Equals compares references, so assigning a different dictionary with the same
    /// content still replaces the field and raises the change notification. Assigning the same
    /// instance does neither.
    /// </summary>
    public Dictionary<Parameters.DeviceBrand, string> DevicesNames
	{
		get
		{
            return _devicesNames;
		}
		set
        {
            if (!Equals(_devicesNames, value))
            {
            	_devicesNames = value;
            	this.NotifyPropertyChanged("DevicesNames");
            }
		}
	}

	/// <summary>
	/// Starts as an empty dictionary, not null, so readers can enumerate it before any assignment.
	/// </summary>
	private Dictionary<Parameters.DeviceBrand, string> _devicesNames = new Dictionary<Parameters.DeviceBrand, string>();

    public RZEN2000Device(IDateTimeParser dateTimeParser) : base(dateTimeParser)
    {
        // Each of the ten correction increase and decrease actions calls EnqueueCorrectionUpdate
        // with its own action value. The SaveWelds lambda reads WeldsFile.FileName when it is
        // invoked, not when this map is built.
        Actions = new Dictionary<DeviceAction, Action>
        {
            { DeviceAction.Initialize, Initialize },
            { DeviceAction.ReadBasicParameters, PobierzUstawieniaPodstawowe },
            { DeviceAction.WriteBasicParameters, WyslijUstawieniaPodstawowe },
            { DeviceAction.WriteAdvancedParameters, WyslijUstZaawansowane },
            { DeviceAction.FormatMemory, FormatPamieciZgrzewow },
            { DeviceAction.DownloadWelds, PobierzZgrzewy },
            { DeviceAction.LoadWelds, LoadFromFileTool },
            { DeviceAction.SaveWelds, () => SaveToFile(WeldsFile.FileName) },
            { DeviceAction.WriteCorrections, WriteCorrections },
            { DeviceAction.ReadMeasurements, ReadMeasurements },
            { DeviceAction.IncreaseInputVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseInputVoltageCorrection) },
            { DeviceAction.DecreaseInputVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseInputVoltageCorrection) },
            { DeviceAction.IncreaseBatteryVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseBatteryVoltageCorrection) },
            { DeviceAction.DecreaseBatteryVoltageCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseBatteryVoltageCorrection) },
            { DeviceAction.IncreaseHotPlateTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseHotPlateTemperatureCorrection) },
            { DeviceAction.DecreaseHotPlateTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseHotPlateTemperatureCorrection) },
            { DeviceAction.IncreaseOutsideTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreaseOutsideTemperatureCorrection) },
            { DeviceAction.DecreaseOutsideTemperatureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreaseOutsideTemperatureCorrection) },
            { DeviceAction.IncreasePressureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.IncreasePressureCorrection) },
            { DeviceAction.DecreasePressureCorrection, () => EnqueueCorrectionUpdate(DeviceAction.DecreasePressureCorrection) },
        };

        CalibrationDates = New.CalibrationDates();

        DeviceType = new DeviceType
        {
            DeviceBrand = Parameters.DeviceBrand.RZEN2000,
            DeviceModel = Parameters.DeviceModel.RZEN_2000,
            DeviceModelList = new Dictionary<Parameters.DeviceModel, string>
                {
                    {
                        Parameters.DeviceModel.RZEN_2000,  Parameters.DeviceModel.RZEN_2000.GetDescription()
					}
                }
		};

        // Two accepted serial-number patterns are given as templates, in this order.
        SerialNumber = new Parameters.WelderSerialNumber(new List<string>()
        {
            "{NF}/{RP:2}",
            "{NF:4}/{RP:4}",
        });

        Protection = New.Protection();
        // PIN protection is offered (PinCodeOption), starts switched off and cannot be configured
        // from here.
        Protection.CanConfigure = false;
        Protection.PinCodeOption = true;
        Protection.PinCodeOnOff = false;

        // Weld recording is fixed at a capacity of 2000 records, starting with nothing used.
        // Weather and area-protection data are recorded, traceability and location are not.
        RecordWelding = new Parameters.RecordWelding()
        {
            Enabled = true,
            Capacity = 2000,
            UsedSpace = 0,
            WeatherCondition = true,
            AreaProtection = true,
            Traceability = false,
            Location = false
        };

        // The outside temperature correction changes by 1.0 on each increase or decrease.
        Temperatures.OutsideCorrectionIncrement = 1.0;
        // Reflection does not guarantee property order, so this list should not be relied on for a
        // fixed column order. Adding a property to IRzen2000Weld adds its name here.
        WeldRecordPropertyNameList = typeof(IRzen2000Weld).GetProperties().Select(pi => { return pi.Name; }).ToList();

		// This null check runs last, after the base constructor and all the setup above, so a null
		// parser throws only at the end of construction.
		this.dateTimeParser = dateTimeParser ?? throw new ArgumentNullException(nameof(dateTimeParser));
    }

    public override void Initialize()
    {
        // When not connected, nothing is read and Initialized is left unchanged. Settings are read
        // first, and Initialized is set only if that call returns normally.
        if (Connection.Connected)
        {
            PobierzUstawieniaPodstawowe();
            Initialized = true;
        }
    }

    /// <summary>
    /// Describes the fields of one weld record, split into the 0x01 and 0x02 groups. Its property
    /// names form WeldRecordPropertyNameList.
    /// </summary>
    public interface IRzen2000Weld
    {
        #region 0x01

        int Number { get; set; }
        DateTime Date { get; set; }
        string WelderName { get; set; }
        string Material { get; set; }
        string Norm { get; set; }
        string Operator { get; set; }
        string ConstructionSite { get; set; }
        bool CalibrationValidity { get; set; }
        int ErrorCode { get; set; }

        #endregion

        #region 0x02

        double WeldBeadWidth { get; set; }
        double Angle { get; set; }
        int EnvironmentTemp { get; set; }
        int HotplateAvgTemp { get; set; }
        int HotplateReqTemp { get; set; }
        int HotplateMinTemp { get; set; }
        int HotplateMaxTemp { get; set; }

        double DnI { get; set; }
        /// <summary>
        /// Only the second diameter and wall values (DnII, EnII) are nullable. SdrII is not, so it
        /// always holds a number.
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

        #endregion

        OutdoorConditions OutdoorConditions { get; set; }
    }
}
