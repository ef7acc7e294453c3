/*
 * Contract for one connected welder: it groups the device's parameter sets behind typed properties
 * and drives work on the device through DeviceAction values. Callers check CanExecute for an
 * action, then run it with Execute or ExecuteAsync, and the Actions map pairs each action with a
 * delegate. Initialize and the Initialized flag mark set-up state, OnTimerTickActions lets
 * subscribers run work on each timer tick, and WeldList holds weld records beside a list of
 * property names.
 */
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LanvaVo.Device
{
    public interface IDevice
    {
        /// <summary>
        /// Mapa wykonywanych akcji na urządzeniu i akcji, po których nastąpi refresh wybranych parametrów urządzenia
        /// </summary>
        Dictionary<DeviceAction, Action> Actions { get; set; }

        string Status { get; set; }
        IBattery Battery { get; set; }
        ICables Cables { get; set; }
        ICooling Cooling { get; set; }
        DeviceConnection Connection { get; set; }
        IDeviceType DeviceType { get; set; }
        /// <summary>
        /// SerialNumber and Name have no setter in this contract, so implementations decide how
        /// they are filled.
        /// </summary>
        IDeviceSerialNumber SerialNumber { get; }
        IDeviceCalibrationDates CalibrationDates { get; set; }
        IDeviceProtection Protection { get; set; }
        IRecordWelding RecordWelding { get; set; }
        IManualDrainValve ManualDrainValve { get; set; }
        Version SoftwareVersion { get; set; }
        string Name { get; }
        bool Initialized { get; set; }
        IWelderDate WelderDate { get; set; }
        IWelderOwner WelderOwner { get; set; }
        ITraceabilityDataBase TraceabilityDataBase { get; set; }
        IWelderOperators WelderOperatorList { get; set; }
        IConstructionSites ConstructionSiteList { get; set; }
        IWeldsFile WeldsFile { get; set; }
        /// <summary>
        /// Handlers take no arguments, so subscribers must read device state themselves when the
        /// tick fires.
        /// </summary>
        event OnTimerTickActionsHandler OnTimerTickActions;

        IList<string> WeldRecordPropertyNameList { get; set; }
        /// <summary>
        /// Items are dynamic, so member access on a weld record is resolved at run time and a
        /// misspelled member fails only then.
        /// </summary>
        ObservableCollection<dynamic> WeldList { get; set; }

        bool IsWeldListFromMemoryDump();
        void Initialize();
        /// <summary>
        /// CanExecute and Execute take the same DeviceAction values that key the Actions map.
        /// </summary>
        bool CanExecute(DeviceAction action);
        void Execute(DeviceAction action);

        /// <summary>
        /// Wykonuje akcje integracji z urządzeniem asynchronicznie.
        /// </summary>
        Task ExecuteAsync(DeviceAction action);

        Dictionary<int, string> ErrorDescription { get; set; }
        IHydraulicActuator HydraulicActuator { get; set; }
        /// <summary>
        /// The type of InputPower also extends IPowerFilter, so the same object can be assigned to
        /// InputPowerFilter.
        /// </summary>
        IInputPower InputPower { get; set; }
        IPowerFilter InputPowerFilter { get; set; }
        /// <summary>
        /// IOutputPower also extends IPowerLimits and IPowerSettings, so one object can back
        /// WeldingPower, WeldingPowerLimits and WeldingPowerSettings.
        /// </summary>
        IOutputPower WeldingPower { get; set; }
        IPowerLimits WeldingPowerLimits { get; set; }
        IPowerSettings WeldingPowerSettings { get; set; }
        IVerifyWeldFitting VerifyWeldFitting { get; set; }
        IWeldingKits WeldingKits { get; set; }
        IDeviceDisplay Display { get; set; }
        IHotplate Hotplate { get; set; }
        IWelderMemory WelderMemory { get; set; }
        IWelderFlash WelderFlash { get; set; }
        ITemperatures Temperatures { get; set; }
        IDeviceCalibrationMode CalibrationMode { get; set; }
        /// <summary>
        /// Same type as Protection; nothing in this contract ties the two properties to one object.
        /// </summary>
        IDeviceProtection DeviceProtection { get; set; }
    }

    /// <summary>
    /// Delegate shape for a callback that receives an IDeviceType.
    /// </summary>
    public delegate void OnDeviceRecognitionDelegate(IDeviceType deviceType);

    public delegate void OnTimerTickActionsHandler();

    /// <summary>
    /// Values are implicit and numbered in declaration order from zero, so inserting a member in
    /// the middle renumbers every later action, which matters wherever the number is stored or
    /// compared.
    /// </summary>
    public enum DeviceAction
    {
        Initialize,
        ReadBasicParameters,
        WriteBasicParameters,

        FormatMemory,

        WriteTraceability,
        ReadAdvancedParameters,
        WriteAdvancedParameters,
        ReadLog,
        /// <summary>
        /// Increase and Decrease members come in pairs that step one setting up or down.
        /// </summary>
        IncreaseDisplayBrightness,
        DecreaseDisplayBrightness,
        IncreaseHotPlateTemperatureCorrection,
        DecreaseHotPlateTemperatureCorrection,
        IncreaseInputVoltageCorrection,
        DecreaseInputVoltageCorrection,
        CalibrationStart,
        CalibrationStop,
        ActuatorSlideForth,
        ActuatorSlideBack,
        ActuatorSlideStop,
        ActuatorTestStart,
        IncreaseWeldingVoltageCorrection,
        DecreaseWeldingVoltageCorrection,
        IncreaseWeldingCurrentCorrection,
        DecreaseWeldingCurrentCorrection,
        IncreaseOutsideTemperatureCorrection,
        DecreaseOutsideTemperatureCorrection,
        IncreaseTransformerTemperatureCorrection,
        DecreaseTransformerTemperatureCorrection,
        ReadMeasurements,

        WriteCorrections, // Wykorzystywać przy ZEXN800
        SetRequestedWeldingVoltage,
        DownloadWelds,
        LoadWelds,
        SaveWelds,
        ProgramBluetooth,
        IncreaseBatteryVoltageCorrection,
        DecreaseBatteryVoltageCorrection,
        IncreasePressureCorrection,
        DecreasePressureCorrection,
        WriteTexts,
        FirmwareUpgrade
    }
}
