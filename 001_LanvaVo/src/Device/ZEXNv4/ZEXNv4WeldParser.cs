/*
 * Fills a dynamic result object, accessed through IZEXNv4Weld, from a downloaded Weld record,
 * flattening parameters, measurements, errors, traceability and location into display fields. The
 * result must already implement IZEXNv4Weld. The same object is returned after being filled. The
 * traceability database is read through the service locator to resolve the fitting manufacturer's
 * name. Access control decides whether the service log is added, which in turn affects the details
 * flag computed at the end.
 */
using System;
using System.Linq;
using Microsoft.Practices.ServiceLocation;
using LanvaVo.Device.Parameters;
using LanvaVo.Resources;
using LanvaVo.Services;

namespace LanvaVo.Device.ZEXNv4
{
    public class ZEXNv4WeldParser
    {
        public static dynamic Parse(Weld data, Tools.Parsers.IDateTimeParser dateTimeParser, ref dynamic result)
        {
            IZEXNv4Weld res = result;

            res._Weld = data;
            res.Number = data.Number;
            res.Date = data.ExecutionDate;
            res.Operator = data.Operator.Name;
            res.ConstructionSite = data.Construction.Name;
            res.DnI = data.Params.DimensionI;
            res.DnII = data.Params.DimensionII;
            // Reads back the two diameters just set: DnI 110 with DnII 0 gives "110", and DnII 90
            // gives "110/90".
            res.Dn = result.DnII == 0 ? $"{result.DnI}" : $"{result.DnI}/{result.DnII}";
            res.WeldingVoltage = Math.Round(data.Measurements.OutputVoltage, 1);
            res.WeldingCurrent = Math.Round(data.Measurements.OutputCurrent, 1);
                
            res.WeldingTime = TimeSpan.FromSeconds(data.Measurements.HeatingTime);
            res.CoolingTime = TimeSpan.FromSeconds(data.Measurements.CoolingTime);
            res.WeldFitting = (FittingTypeText)data.Params.Fitting;
            // Resolves the barcode's manufacturer code to a name. It falls back to the raw code
            // when the database has no list or no match, and gives null when there is no barcode
            // data.
            res.WeldFittingManufacturer = ServiceLocator.Current.GetInstance<ITraceabilityDataBase>().Manufacturers?.FirstOrDefault(m => m.Code == data.BarcodeData?.ManufacturerCode)?.Name ?? data.BarcodeData?.ManufacturerCode;
            res.EnvironmentTemp = Math.Round(data.Measurements.TempOutside, 1);
            res.InputPowerVoltage = Math.Round(data.Measurements.InputVoltage, 1);
            res.InputPowerSource = data.Supply.ToString();
            ErrorCodes errors = new ErrorCodes(data.Errors);
            // ErrorCode is the stage of the last ERROR-level entry, and _HasError follows from it
            // being non-zero.
            res.ErrorCode = errors.GetLastError();
            res.ErrorCodeText = errors;
            res._HasError = res.ErrorCode != 0 ? true : false;

            // The service log is filled only for service access, so for other users it cannot make
            // _HasDetails true.
            if (Services.AccessControl.Current.IsService)
            {
                res.ServiceLog = errors.GetServiceLog();
            }
                        
            res.CalibrationValidity = data.Callibration;
            res.AlignerUsed = data.Params.CentratorUsed;
            res.PipeScraped = data.Params.Scraped;
            res.SetupMethod = data.Params.Input == Input.MANUAL ? "M" : "A";
            
            #region Traceability
            res.TraceabilityCodes = new TraceabilityCodes(data.Traceability);
            #endregion Traceability

            // A missing location still yields an empty Location object, so the HasValue check
            // below is safe. When a source is set, the comment is the resource named
            // "LocationSource" plus the enum name.
            res.Location = data.Location == null ? new Location() : new Location()
            {
                Latitude = new Latitude() { DecimalDegrees = data.Location.Value.Latitude },
                Longitude = new Longitude() { DecimalDegrees = data.Location.Value.Longitude },
                Altitude = new Altitude() { Meters = data.Location.Value.Altitude },
                Comment = data.Location.Value.Source != null ? Lang.ResourceManager.GetString("LocationSource" + Enum.GetName(typeof(LocationSource), data.Location.Value.Source)) : null
            };
            res.WeldDescription = data.Infotext?.ToString();

            // Details are shown when any of these is present: location, traceability codes,
            // service log or description.
            res._HasDetails = (res.Location.HasValue || ((TraceabilityCodes)res.TraceabilityCodes).HasValue || !string.IsNullOrEmpty(res.ServiceLog) || !string.IsNullOrEmpty(res.WeldDescription)) ? true : false;

            res.OutputEnergy = data.Measurements.OutputEnergy;            
            return result;
        }
    }
}
