/*
 * Copies a device's stored configuration, held as a SerializableStruct keyed by numeric IDs, into
 * this device's parameter objects. The lower IDs are read without a check, while IDs 16 and above
 * are each read only when ExistsID reports them, so a payload without one of them leaves that
 * setting untouched. Some IDs hold nested structs with their own numbering, and ID 30 can
 * overwrite flags set by earlier steps. The name, serial number, production date and format are
 * copied into _savedSettings only after every ID has been applied.
 */
using Microsoft.Win32;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LanvaVo.Device
{
    public partial class ZEXN4000Device : DeviceBase
    {
        /// <summary>
        /// IDs 1 to 12, 14 and 15 are read without an ExistsID check, so every payload passed here
        /// has to carry them, while ID 13 is never read.
        /// </summary>
        private void ZestawDeserialize(SerializableStruct data)
        {
            SerialNumber.Number = data.GetData<ushort>(2);
            CalibrationDates.Date = data.GetData<SerializableStruct>(3).Cast<DateTime>();
            CalibrationDates.ValidityDate = data.GetData<SerializableStruct>(4).Cast<DateTime>();
            SerialNumber.ManufactureDate = data.GetData<SerializableStruct>(5).Cast<DateTime>();
            WeldingPower.VoltageCorrection = data.GetData<sbyte>(6);
            WeldingPower.CurrentCorrection = data.GetData<sbyte>(7);
            _otherSettings.PradZwarcia = data.GetData<ushort>(8);
            var devName = data.GetData<string>(1);
            var devModel = data.GetData<byte>(9);
            // The model is first matched by its name from ID 1; if FirstOrDefault finds no pair
            // with a key other than NONE, the byte code from ID 9 is looked up in
            // DeviceModelAdapter instead.
            var devModelName = DeviceType.DeviceModelList.FirstOrDefault(x=>x.Value == devName);
            DeviceType.DeviceModel = devModelName.Key != DeviceModel.NONE ? devModelName.Key : DeviceModelAdapter.FirstOrDefault(x => x.Value == devModel).Key;
            RecordWelding.Enabled = data.GetData<bool>(10);
            RecordWelding.Traceability = data.GetData<bool>(11);
            RecordWelding.Location = data.GetData<bool>(12);
            // Both flags start as false and become true only if the ID 30 block below finds sub-ID
            // 7.
            RecordWelding.InfoText = false;
            RecordWelding.OutputEnergy = false;
            _otherSettings.Mc = data.GetData<ushort>(14);
            _otherSettings.Fk = data.GetData<ushort>(15);
            if (data.ExistsID(16))
            {
                InputPower.VoltageCorrection = data.GetData<sbyte>(16);
            }
            if (data.ExistsID(17))
            {
                Cooling.Cooling = data.GetData<bool>(17);
            }
            if (data.ExistsID(18))
            {
                SerialNumber.Format = data.GetData<string>(18);
            }
            if (data.ExistsID(19))
            {
                Battery.Mounted = data.GetData<bool>(19);
            }
            if (data.ExistsID(21))
            {
                Temperatures.OutsideCorrection = data.GetData<byte>(21);
            }
            // The byte holds tenths, so a stored 35 becomes a length of 3.5.
            if (data.ExistsID(22))
            {
                //Odczyt dtł. kabli od welder
                Cables.Length = (double)data.GetData<byte>(22) / 10;
            }
            if (data.ExistsID(23))
            {
                InputPowerFilter.Filter = data.GetData<byte>(23);
            }
            if (data.ExistsID(24))
            {
                Temperatures.TransformerCorrection = data.GetData<byte>(24);
            }

            // When no limits are stored, they come from a table keyed by part of the model name,
            // checked against DeviceModel.ToString().
            if (data.ExistsID(25))
            {
                var powerLimits = data.GetData<SerializableStruct>(25);
                WeldingPowerLimits.MaxCurrent = powerLimits.GetData<byte>(1);
                WeldingPowerLimits.MaxVoltage = powerLimits.GetData<byte>(2);
                WeldingPowerLimits.MinVoltage = powerLimits.GetData<byte>(3);
            }
            else
            {
                var powerLimitsDict = new Dictionary<string,byte[]>()
                {
                    {"1500",new byte[]{8,44,60}},
                    {"*",new byte[]{8,48,80}},
                    {"4000",new byte[]{8,48,100}},
                    {"5000",new byte[]{8,48,110}}
                };
                // "*" is the fallback row: a model whose name has none of "1500", "4000" or "5000"
                // keeps 8, 48 and 80.
                var devicePower = powerLimitsDict["*"];
                foreach (var devicePowerData in powerLimitsDict)
                {
                    if (DeviceType.DeviceModel.ToString().Contains(devicePowerData.Key))
                    {
                        devicePower = devicePowerData.Value;
                        break;
                    }
                }
                // Each row is ordered MaxCurrent, MaxVoltage, MinVoltage, so a model whose name
                // contains "5000" gets 8, 48 and 110.
                WeldingPowerLimits.MaxCurrent = devicePower[0];
                WeldingPowerLimits.MaxVoltage = devicePower[1];
                WeldingPowerLimits.MinVoltage = devicePower[2];
            }
            // A new VerifyWeldFitting object is created whenever ID 26 exists, replacing any
            // earlier one.
            if (data.ExistsID(26))
            {
                VerifyWeldFitting = New.VerifyWeldFitting();
                byte verifyType = 0;
                // A byte value is read as 0 for off, 1 for verify, and 2 for verify with forced
                // verification. If the value cannot be read as a byte, it is read as a bool and
                // the forced flag is not set here.
                if (data.TryGetData<byte>(ref verifyType, 26))
                {
                    VerifyWeldFitting.VerifyWeldFitting = verifyType != 0;
                    VerifyWeldFitting.ForcedVerifyWeldFitting = verifyType == 2;
                }
                else
                {
                    VerifyWeldFitting.VerifyWeldFitting = data.GetData<bool>(26) ;
                }
            }
            if (data.ExistsID(27))
            {
                var tempRange = data.GetData<SerializableStruct>(27);
                Temperatures.OutsideRange = new MinMax<short>()
                {
                    Min = tempRange.GetData<short>(1),
                    Max = tempRange.GetData<short>(2),
                };
            }
            if (data.ExistsID(28))
            {
                WelderOperatorList.OperatorSelection = data.GetData<bool>(28);
            }
            if(data.ExistsID(29))
            {
                ConstructionSiteList.ConstructionSiteSelection = data.GetData<bool>(29);
            }
            if (data.ExistsID(30))
            {
                var welderParams = data.GetData<SerializableStruct>(30);
                // Sub-IDs 2 and 3 of the ID 30 struct are not read; modes sit in a nested struct
                // at sub-ID 1.
                var modes = welderParams.GetData<SerializableStruct>(1);
                WeldingModes = New.WeldingModes();
                WeldingModes.Manually = modes.GetData<bool>(1);
                WeldingModes.Scanner = modes.GetData<bool>(2);
                WeldingModes.Barcode = modes.GetData<bool>(3);
                WeldingModes.AsPrevious = modes.GetData<bool>(4);
                CalibrationDates.WeldAfterCalibration = welderParams.GetData<bool>(4);
                WelderDate.CanEditDate = welderParams.GetData<bool>(5);
                WelderDate.CanEditTime = welderParams.GetData<bool>(6);
                // Sub-IDs 7 to 10 are read as one group that is guarded only by sub-ID 7, which
                // also lets InfoText and OutputEnergy override the false values set earlier.
                if (welderParams.ExistsID(7))
                {
                    WelderOperatorList.OperatorBadge = welderParams.GetData<bool>(7);
                    ConstructionSiteList.ConstructionSiteBadge = welderParams.GetData<bool>(8);
                    RecordWelding.InfoText = welderParams.GetData<bool>(9);
                    RecordWelding.OutputEnergy = welderParams.GetData<bool>(10);
                }
                if (welderParams.ExistsID(11))
                {
                    // The object created for ID 26 is reused when it exists, so the flags set
                    // there survive, and a new one is created only when it is null.
                    VerifyWeldFitting = VerifyWeldFitting ?? New.VerifyWeldFitting();
                    VerifyWeldFitting.PipeScrapeMessage = welderParams.GetData<bool>(11);
                    VerifyWeldFitting.PowerSourceMessage = welderParams.GetData<bool>(12);
                    VerifyWeldFitting.AlignerMessage = welderParams.GetData<bool>(13);
                }
            }
            if(data.ExistsID(31))
            {
                WeldingVoltageChangeSpeed = WeldingPower;
                WeldingVoltageChangeSpeed.Speed = data.GetData<byte>(31);
                WeldingVoltageChangeSpeed.SpeedList = VoltageChangeSpeed.SpeedList;
            }
            if(data.ExistsID(32))
            {
                var welderName = data.GetData<SerializableStruct>(32);
                WelderManufacturer.Name1 = welderName.GetData<string>(1);
                WelderManufacturer.Name2 = welderName.GetData<string>(2);
                WelderManufacturer.Address1 = welderName.GetData<string>(3);
                // Address2 is optional inside the struct and keeps its previous value when sub-ID
                // 4 is absent.
                if (welderName.ExistsID(4))
                {
                    WelderManufacturer.Address2 = welderName.GetData<string>(4);
                }
            }
            if(data.ExistsID(33))
            {
                WelderManufacturer.LogoId = data.GetData<short>(33);
            }
            // This runs last so the snapshot holds the values just loaded, while Name is taken as
            // it stands and is not read from the data.
            _savedSettings.Name = Name;
            _savedSettings.Number = SerialNumber.Number;
            _savedSettings.ProductionDate = SerialNumber.ManufactureDate;
            _savedSettings.Format = SerialNumber.Format;
        }
    }
}
