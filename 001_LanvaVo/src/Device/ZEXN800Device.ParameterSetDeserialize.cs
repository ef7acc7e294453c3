/*
 * Loads a device's power-source settings from a SerializableStruct whose entries are keyed by byte
 * IDs from PowerSourceSettings, and copies each value into the matching settings object on the
 * device. The first group of entries is read without any presence check. Every later entry is
 * applied only if ExistsID finds it, so a missing entry leaves the current property value
 * unchanged. Ranges, the manufacturer and working settings arrive as nested structs, each read
 * with its own subitem IDs. After loading, the name and serial-number fields are copied into
 * _savedSettings.
 */
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using System;
using System.Linq;

namespace LanvaVo.Device
{
    public partial class ZEXN800Device : DeviceBase, ITextDevice, IProgressAction
    {
        private void ZestawDeserialize(SerializableStruct data)
        {
            SerialNumber.Number = data.GetData<ushort>((byte)PowerSourceSettings.NumerSzeregowy);
            // Dates are stored as nested structs and turned into DateTime through Cast, not read
            // as a plain value.
            CalibrationDates.Date = data.GetData<SerializableStruct>((byte)PowerSourceSettings.DataKalibracji).Cast<DateTime>();
            CalibrationDates.ValidityDate = data.GetData<SerializableStruct>((byte)PowerSourceSettings.DataWaznosciKalibracji).Cast<DateTime>();
            ((WelderSerialNumber)SerialNumber).ManufactureDate = data.GetData<SerializableStruct>((byte)PowerSourceSettings.DataProdukcji).Cast<DateTime>();
            WeldingPower.VoltageCorrection = data.GetData<sbyte>((byte)PowerSourceSettings.KorektaNapieciaRoboczego);
            WeldingPower.CurrentCorrection = data.GetData<sbyte>((byte)PowerSourceSettings.KorektaNatezeniaPradu);
            _otherSettings.PradZwarcia = data.GetData<ushort>((byte)PowerSourceSettings.PradZwarcia);
            var devModel = data.GetData<byte>((byte)PowerSourceSettings.Model);
            var devName = data.GetData<string>((byte)PowerSourceSettings.Nazwa);
            // Looks up the model by its stored name first; dt is a KeyValuePair, so it holds a
            // default key when nothing matches.
            var dt = DeviceType.DeviceModelList.FirstOrDefault(x => x.Value == devName);
            // A name match counts only if its key is not NONE; otherwise the numeric model code is
            // looked up in DeviceModelAdapter. For example, a name missing from DeviceModelList
            // falls back to the byte code.
            DeviceType.DeviceModel = (dt.Key != DeviceModel.NONE) ? dt.Key : DeviceModelAdapter.FirstOrDefault(x => x.Value == devModel).Key;
            // Depends on the model chosen just above: recording is enabled only for models whose
            // enum name starts with "ZEEN".
            RecordWelding.Enabled = DeviceType.DeviceModel.ToString().StartsWith("ZEEN");
            RecordWelding.Traceability = data.GetData<bool>((byte)PowerSourceSettings.SledzenieSkładu);
            // This value can be overwritten below by the GPS entry, which runs later and sets
            // Location from its own state.
            RecordWelding.Location = data.GetData<bool>((byte)PowerSourceSettings.ZapisLokalizacji);
            // From here on, entries are optional and are guarded by ExistsID.
            if (data.ExistsID((byte)PowerSourceSettings.KorektaNapieciaZasilania))
            {
                InputPower.VoltageCorrection = data.GetData<sbyte>((byte)PowerSourceSettings.KorektaNapieciaZasilania);
            }
            if (data.ExistsID((byte)PowerSourceSettings.UrzadzenieChlodzace))
            { Cooling.Cooling = data.GetData<bool>((byte)PowerSourceSettings.UrzadzenieChlodzace); }
            if (data.ExistsID((byte)PowerSourceSettings.NumerSzeregowyFormat))
            { SerialNumber.Format = data.GetData<string>((byte)PowerSourceSettings.NumerSzeregowyFormat); }
            if (data.ExistsID((byte)PowerSourceSettings.Akumulator))
            { _otherSettings.Akumulator = data.GetData<bool>((byte)PowerSourceSettings.Akumulator); }
            if (data.ExistsID((byte)PowerSourceSettings.KorektaTemperaturyOtoczenia))
            { Temperatures.OutsideCorrection = data.GetData<byte>((byte)PowerSourceSettings.KorektaTemperaturyOtoczenia); }
            if (data.ExistsID((byte)PowerSourceSettings.KablePrzewodowe))
            { Cables.Length = data.GetData<byte>((byte)PowerSourceSettings.KablePrzewodowe) / 10.0; }
            if (data.ExistsID((byte)PowerSourceSettings.Zakres))
            {
                // The range block holds the Rp and network correction values as doubles and the
                // voltage and current limits as bytes.
                var zakr = data.GetData<SerializableStruct>((byte)PowerSourceSettings.Zakres);
                _otherSettings.Rp = zakr.GetData<double>((byte)RangeSubitems.Rp);
                _otherSettings.KorektaSieci = zakr.GetData<double>((byte)RangeSubitems.KorektaSieci);
                WeldingPowerLimits.MinVoltage = zakr.GetData<byte>((byte)RangeSubitems.MinimalneNapiecie);
                WeldingPowerLimits.MaxVoltage = zakr.GetData<byte>((byte)RangeSubitems.MaksymalneNapiecie);
                WeldingPowerLimits.MaxCurrent = zakr.GetData<byte>((byte)RangeSubitems.MaksymalnyPrad);
            }
            if (data.ExistsID((byte)PowerSourceSettings.KorektaTemperaturyTransformatora))
            { Temperatures.TransformerCorrection = data.GetData<byte>((byte)PowerSourceSettings.KorektaTemperaturyTransformatora); }
            if (data.ExistsID((byte)PowerSourceSettings.GPS))
            {
                var validGps = data.GetData<byte>((byte)PowerSourceSettings.GPS);
                // The GPS entry has three states. Any state other than Disabled enables GPS, but
                // location recording is on only for the exact On state.
                GpsOnOff = validGps != (byte)ThreeState.Disabled;
                RecordWelding.Location = (validGps == (byte)ThreeState.On);
            }
            if (data.ExistsID((byte)PowerSourceSettings.WeryfikacjaSpawnia))
            { VerifyWeldFitting = New.VerifyWeldFitting(); 
                VerifyWeldFitting.VerifyWeldFitting = data.GetData<bool>((byte)PowerSourceSettings.WeryfikacjaSpawnia); }
            if (data.ExistsID((byte)PowerSourceSettings.ZakresTemperaturOtoczenia))
            {
                var rt = data.GetData<SerializableStruct>((byte)PowerSourceSettings.ZakresTemperaturOtoczenia);
                // Builds a fresh MinMax from the two short subitems instead of changing the
                // existing range.
                Temperatures.OutsideRange = new MinMax<short>() { Min = rt.GetData<short>((byte)TemperatureRangeSubitems.Minimum), Max = rt.GetData<short>((byte)TemperatureRangeSubitems.Maksimum) };
            }
            if (data.ExistsID((byte)PowerSourceSettings.ProducentSpawarki))
            {
                var mnf = data.GetData<SerializableStruct>((byte)PowerSourceSettings.ProducentSpawarki);
                // A new Manufacturer object is assigned, so values on the previous instance are
                // not carried over.
                WelderManufacturer = New.Manufacturer();
                WelderManufacturer.Name1 = mnf.GetData<string>((byte)WelderManufacturerSubitems.Nazwa1);
                WelderManufacturer.Name2 = mnf.GetData<string>((byte)WelderManufacturerSubitems.Nazwa2);
                WelderManufacturer.Address1 = mnf.GetData<string>((byte)WelderManufacturerSubitems.Adres1);
            }
            if (data.ExistsID((byte)PowerSourceSettings.UstawieniaPracySpawarki))
            {
                var stn = data.GetData<SerializableStruct>((byte)PowerSourceSettings.UstawieniaPracySpawarki);
                // Welding modes sit one level deeper, in the Parametry struct inside the
                // working-settings struct.
                var pr = stn.GetData<SerializableStruct>((byte)WorkingSettings.Parametry);
                // A new WeldingModes object replaces the old one, so all four flags come only from
                // this struct.
                WeldingModes = New.WeldingModes();
                WeldingModes.Manually = pr.GetData<bool>((byte)WeldingParams.Reczny);
                WeldingModes.Scanner = pr.GetData<bool>((byte)WeldingParams.Skaner);
                WeldingModes.Barcode = pr.GetData<bool>((byte)WeldingParams.KodKreskowy);
                WeldingModes.AsPrevious = pr.GetData<bool>((byte)WeldingParams.JakPoprzednio);
                WelderOperatorList.OperatorSelection = stn.GetData<bool>((byte)WorkingSettings.WyborSpawacza);
                ConstructionSiteList.ConstructionSiteSelection = stn.GetData<bool>((byte)WorkingSettings.WyborPlacuBudowy);
                CalibrationDates.WeldAfterCalibration = stn.GetData<bool>((byte)WorkingSettings.ZgrzewAfterKalibracji);
                WelderDate.CanEditDate = stn.GetData<bool>((byte)WorkingSettings.EdytujDate);
                WelderDate.CanEditTime = stn.GetData<bool>((byte)WorkingSettings.EdytujCzas);
                if (stn.ExistsID((byte)WorkingSettings.WeryfikacjaSpawnia))
                {
                    // Keeps the object created from the top-level verification entry if there is
                    // one, so both sources set fields on the same instance.
                    VerifyWeldFitting = VerifyWeldFitting ?? New.VerifyWeldFitting();
                    VerifyWeldFitting.PowerSourceMessage = stn.GetData<bool>((byte)WorkingSettings.WeryfikacjaSpawnia);
                    // The aligner message is read under the same presence check as the
                    // power-source message, with no check of its own.
                    VerifyWeldFitting.AlignerMessage = stn.GetData<bool>((byte)WorkingSettings.KomunikatPozycjonera);
                }
                // Called only when the working-settings block is present, after all of its values
                // have been assigned.
                AdjustWeldProperties();
            }
            // Runs after all entries are applied, so the copy reflects the loaded serial number,
            // format and manufacture date.
            _savedSettings.Name = Name;
            _savedSettings.Number = SerialNumber.Number;
            _savedSettings.ProductionDate = SerialNumber.ManufactureDate;
            _savedSettings.Format = SerialNumber.Format;
        }
    }
}
