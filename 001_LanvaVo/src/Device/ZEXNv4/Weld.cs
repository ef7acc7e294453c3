using System;
using System.Collections.Generic;

namespace LanvaVo.Device.ZEXNv4
{
    /// <summary>
    /// One weld record: body of GetWeld and an item of the "welds" member of a .zee4 file.
    /// </summary>
    public class Weld
    {
        public int Number;
        public DateTime ExecutionDate;
        public Operator Operator;
        public Construction Construction;
        public WeldParams Params;
        public Measurements Measurements;
        public BarcodeCodeData BarcodeData;
        public SupplyType Supply;
        public List<WeldError> Errors;
        public bool Callibration;
        public TraceabilityItems Traceability;
        /// <summary>
        /// Null when the weld was recorded without a location.
        /// </summary>
        public WeldLocation? Location;
        public Infotext Infotext;
    }

    public class WeldParams
    {
        public int DimensionI;
        public int DimensionII;
        public FittingType Fitting;
        public bool CentratorUsed;
        public bool Scraped;
        public Input Input;
    }

    /// <summary>
    /// Position in decimal degrees and altitude in meters; Source is null when unknown.
    /// </summary>
    public struct WeldLocation
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public LocationSource? Source;
    }

    /// <summary>
    /// Names match the resource keys "LocationSource" + name.
    /// </summary>
    public enum LocationSource
    {
        Manual,
        Module
    }

    /// <summary>
    /// How the weld parameters were entered.
    /// </summary>
    public enum Input
    {
        MANUAL
    }

    public enum SupplyType
    {
        Mains,
        Generator
    }

    /// <summary>
    /// Fitting kind; the number selects the resource key "Ksztaltka_" + number.
    /// </summary>
    public enum FittingType
    {
    }

    public enum AccessoryType
    {
    }

    public enum EnergyCorrection
    {
    }

    public enum Cycle
    {
    }

    public enum ControlMode
    {
    }

    public enum TimeCorrection
    {
    }

    /// <summary>
    /// Contract for one weld record shown on the weld pages; members prefixed with an underscore
    /// carry state rather than displayed weld data.
    /// </summary>
    public interface IZEXNv4Weld
    {
        bool _HasError { get; set; }
        bool _HasDetails { get; set; }
        Weld _Weld { get; set; }

        int Number { get; set; }
        DateTime Date { get; set; }
        string Operator { get; set; }
        string ConstructionSite { get; set; }
        int DnI { get; set; }
        int DnII { get; set; }
        string Dn { get; set; }
        double WeldingVoltage { get; set; }
        double WeldingCurrent { get; set; }
        TimeSpan WeldingTime { get; set; }
        TimeSpan CoolingTime { get; set; }
        ILanguageString WeldFitting { get; set; }
        string WeldFittingManufacturer { get; set; }
        string SetupMethod { get; set; }

        double EnvironmentTemp { get; set; }
        double InputPowerVoltage { get; set; }
        string InputPowerSource { get; set; }

        int ErrorCode { get; set; }
        ILanguageString ErrorCodeText { get; set; }
        string ServiceLog { get; set; }
        bool CalibrationValidity { get; set; }
        bool AlignerUsed { get; set; }
        bool PipeScraped { get; set; }

        ILanguageString TraceabilityCodes { get; set; }
        string WeldDescription { get; set; }
        Location Location { get; set; }
        double? OutputEnergy { get; set; }
    }
}
