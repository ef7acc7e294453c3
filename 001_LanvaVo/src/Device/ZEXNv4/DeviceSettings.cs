using System;
using System.Collections.Generic;

namespace LanvaVo.Device.ZEXNv4
{
    /// <summary>
    /// Body of GetDeviceSettings / SetDeviceSettings and the "device" member of a .zee4 file.
    /// Member names are the JSON names the device uses. Internal because InputPower is the
    /// internal MainPower.
    /// </summary>
    internal class DeviceSettings
    {
        public string Name;
        public DeviceType Type;
        public ThreeState LockPIN;
        public Company Owner;
        public Company Manufacturer;
        public List<Operator> Operators;
        public List<Construction> Constructions;
        public PowerControlSpeed ControlSpeed;
        public uint Number;
        public string Format;
        public DateTime CalibDate;
        public DateTime CalibExpirDate;
        public DateTime ProductionDate;
        public bool WeldsRegistration;
        public bool TraceabilityRegistration;
        public bool Cooling;
        public float CableLength;
        public ValueRange<int> VoltageRange;
        public ValueRange<int> CurrentRange;
        public ThreeState Gps;
        public bool FittingTest;
        public bool? ForcedFittingTest;
        public ValueRange<int> OutTempRange;
        public MeasurementsCorrections Corrections;
        public AccessRights Rights;
        /// <summary>
        /// Optional: left out when the supply system or its ranges are unknown.
        /// </summary>
        public MainPower InputPower;
    }

    public class Company
    {
        public List<string> Names;
        public string Address;
    }

    public class Operator
    {
        public string Name;
    }

    public class Construction
    {
        public string Name;
    }

    public class ValueRange<T>
    {
        public T Min;
        public T Max;
    }

    public class AccessRights
    {
        public WeldingModes Modes;
        public bool OperatorSelection;
        public bool OperatorBadge;
        public bool ConstructionSelection;
        public bool ConstructionBadge;
        public bool WeldingAfterCalibration;
        public bool CanEditDate;
        public bool CanEditTime;
        public bool Infotext;
        public bool OutputEnergy;
        public bool AskSupplyType;
        public bool AskAligner;
        public bool? AskScraped;
    }

    public class WeldingModes
    {
        public bool Manual;
        public bool Scanner;
        public bool Barcode;
        public bool AsPrevious;
    }

    /// <summary>
    /// Sent as the number of the VoltageChangeSpeed.SpeedList key.
    /// </summary>
    public enum PowerControlSpeed
    {
    }

    /// <summary>
    /// Device type byte; several models share one (see ZEXNv4Device.deviceModelAdapter).
    /// </summary>
    public enum DeviceType : byte
    {
        SyncroWelderSandard,
        SyncroWelderLarge,
        SyncroWelderXLarge,
        RefWelder800,
        RefWelder2000,
        RefWelder3000,
    }

    /// <summary>
    /// An option the device may lack (Disabled), have switched off or have switched on.
    /// </summary>
    public enum ThreeState
    {
        Disabled = 0,
        Off = 1,
        On = 2
    }

    /// <summary>
    /// Body of GetGlobalSettings and the "global" member of a .zee4 file.
    /// </summary>
    public class GlobalSettings
    {
        public uint WeldsMemoryCapacity;
        public uint WeldsMemoryUsage;
        public EmbeddedVersion Firmware;
    }

    /// <summary>
    /// Body of SetCorrections and DeviceSettings.Corrections: one multiplier per measured value.
    /// </summary>
    public class MeasurementsCorrections
    {
        public LinearCompensationParams<float> InputVoltage;
        public LinearCompensationParams<float> OuputVoltage;
        public LinearCompensationParams<float> OutputCurrent;
        public LinearCompensationParams<float> TempOutside;
        public LinearCompensationParams<float> TempTransformer;
    }

    public class LinearCompensationParams<T>
    {
        public float Multiply;
    }
}
