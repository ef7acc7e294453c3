/*
 * Moves the welder's settings between this object and the device over Connection. Basic settings
 * are downloaded (global settings, owner, operators, construction sites, weld memory usage,
 * selected set) and uploaded (owner, operators, sites), and advanced settings (date, the settings
 * set, global settings) are uploaded. Each exchange calls Connection.SendData with a byte code and
 * a callback that reads or writes Connection.Stream, mostly as tagged BinarySerializer structs.
 * The public sequences start with PrzelaczOkno(5), end with PrzelaczOkno(0), and pause between
 * steps. Downloads fill the device's lists and setting objects, which uploads then read back.
 */
namespace LanvaVo.Device;

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Device;

public partial class ZEXN4000Device : DeviceBase
{
    /// <summary>
    /// Writes the settings set as one struct tagged with id. Each field has its own numeric tag,
    /// and tags 13 and 20 are never written. The thread pauses for sleep milliseconds between some
    /// groups of writes. Optional groups are written only when their source object or value is
    /// present.
    /// </summary>
    private void ZestawSerialize(BinarySerializer ser, byte id = 0, int sleep = 100)
    {
        ser.WriteBeginStruct(id);
        ser.WriteDataStringACSII(1, DeviceType.DeviceModel.GetDescription());
        Thread.Sleep(sleep);
        ser.WriteDataU16(2, (ushort) SerialNumber.Number);
        CalibrationDates.Date.Serialize(ser, 3);
        CalibrationDates.ValidityDate.Serialize(ser, 4);
        ((WelderSerialNumber)SerialNumber).ManufactureDate.Serialize(ser, 5);
        Thread.Sleep(sleep);
        ser.WriteDataS8(6, (sbyte) WeldingPower.VoltageCorrection);
        ser.WriteDataS8(7, (sbyte) WeldingPower.CurrentCorrection);
        ser.WriteDataU16(8, _otherSettings.PradZwarcia);
        ser.WriteDataU8(9, DeviceModelAdapter[DeviceType.DeviceModel]);
        ser.WriteDataBool(10, RecordWelding.Enabled);
        ser.WriteDataBool(11, RecordWelding.Traceability);
        ser.WriteDataBool(12, RecordWelding.Location);
        ser.WriteDataU16(14, _otherSettings.Mc);
        ser.WriteDataU16(15, _otherSettings.Fk);
        ser.WriteDataS8(16, (sbyte) InputPower.VoltageCorrection);
        ser.WriteDataBool(17, Cooling.Cooling);
        Thread.Sleep(sleep);
        ser.WriteDataStringACSII(18, SerialNumber.Format);
        Thread.Sleep(sleep);
        ser.WriteDataBool(19, Battery.Mounted);
        ser.WriteDataU8(21, (byte) Temperatures.OutsideCorrection);
        // The cable length is sent in tenths, so 2.5 becomes 25. One byte can hold at most 25.5.
        ser.WriteDataU8(22, (byte) (Cables.Length * 10.0));
        ser.WriteDataU8(23, (byte) InputPowerFilter.Filter);
        ser.WriteDataU8(24, (byte) Temperatures.TransformerCorrection);
        // Nested struct 25 holds the three power limits and is closed by the WriteEndData that
        // follows.
        ser.WriteBeginStruct(25);
        ser.WriteData((byte) 1, WeldingPowerLimits.MaxCurrent);
        ser.WriteData((byte) 2, WeldingPowerLimits.MaxVoltage);
        ser.WriteData((byte) 3, WeldingPowerLimits.MinVoltage);
        ser.WriteEndData();
        // Tag 26 has two encodings. When ForcedVerifyWeldFitting has a value it is sent as a byte:
        // 2 if forced is true, otherwise 1 if VerifyWeldFitting is true, otherwise 0. For example,
        // forced false with verify true gives 1. Without a forced value, a plain bool is sent.
        if (VerifyWeldFitting != null)
        {
            if (VerifyWeldFitting.ForcedVerifyWeldFitting.HasValue)
                ser.WriteDataU8((byte) 26, (byte) (VerifyWeldFitting.ForcedVerifyWeldFitting.GetValueOrDefault() ? 2 : (VerifyWeldFitting.VerifyWeldFitting.GetValueOrDefault() ? 1 : 0)));
            else
                ser.WriteDataBool((byte) 26, VerifyWeldFitting.VerifyWeldFitting.GetValueOrDefault());
        }

        if (Temperatures.OutsideRange != null)
        {
            ser.WriteBeginStruct(27);
            ser.WriteData((byte) 1, Temperatures.OutsideRange.Min);
            ser.WriteData((byte) 2, Temperatures.OutsideRange.Max);
            ser.WriteEndData();
        }

        // An unset selection is sent as false.
        ser.WriteDataBool((byte) 28, WelderOperatorList.OperatorSelection.GetValueOrDefault(false));
        ser.WriteDataBool((byte) 29, ConstructionSiteList.ConstructionSiteSelection.GetValueOrDefault(false));
        // Struct 30 nests struct 1 for the four welding modes and then holds tags 4 to 13. Tags 2
        // and 3 are not used at this level.
        if (WeldingModes != null)
        {
            ser.WriteBeginStruct(30);
            ser.WriteBeginStruct(1);
            ser.WriteData((byte) 1, WeldingModes.Manually);
            ser.WriteData((byte) 2, WeldingModes.Scanner);
            ser.WriteData((byte) 3, WeldingModes.Barcode);
            ser.WriteData((byte) 4, WeldingModes.AsPrevious);
            ser.WriteEndData();
            ser.WriteData((byte) 4, CalibrationDates.WeldAfterCalibration.GetValueOrDefault());
            ser.WriteData((byte) 5, WelderDate.CanEditDate.GetValueOrDefault());
            ser.WriteData((byte) 6, WelderDate.CanEditTime.GetValueOrDefault());
            ser.WriteData((byte) 7, WelderOperatorList.OperatorBadge.GetValueOrDefault());
            ser.WriteData((byte) 8, ConstructionSiteList.ConstructionSiteBadge.GetValueOrDefault());
            ser.WriteData((byte) 9, RecordWelding.InfoText);
            ser.WriteData((byte) 10, RecordWelding.OutputEnergy);
            // Each of tags 11 to 13 is written only when VerifyWeldFitting exists and that message
            // has a value.
            if ((VerifyWeldFitting != null ? (VerifyWeldFitting.PipeScrapeMessage.HasValue ? 1 : 0) : 0) != 0)
                ser.WriteData((byte) 11, VerifyWeldFitting.PipeScrapeMessage.GetValueOrDefault());
            if ((VerifyWeldFitting != null ? (VerifyWeldFitting.PowerSourceMessage.HasValue ? 1 : 0) : 0) != 0)
                ser.WriteData((byte) 12, VerifyWeldFitting.PowerSourceMessage.GetValueOrDefault());
            if ((VerifyWeldFitting != null ? (VerifyWeldFitting.AlignerMessage.HasValue ? 1 : 0) : 0) != 0)
                ser.WriteData((byte) 13, VerifyWeldFitting.AlignerMessage.GetValueOrDefault());
            ser.WriteEndData();
        }

        if (WeldingVoltageChangeSpeed != null)
            ser.WriteData((byte) 31, (byte) WeldingVoltageChangeSpeed.Speed);
        if (WelderManufacturer != null)
        {
            ser.WriteBeginStruct(32);
            // An empty or null text is replaced by a single space. The same substitution is used
            // for all four manufacturer lines.
            ser.WriteDataStringUNICODE((byte) 1, string.IsNullOrEmpty(WelderManufacturer.Name1) ? " " : WelderManufacturer.Name1);
            Thread.Sleep(sleep);
            ser.WriteDataStringUNICODE((byte) 2, string.IsNullOrEmpty(WelderManufacturer.Name2) ? " " : WelderManufacturer.Name2);
            Thread.Sleep(sleep);
            ser.WriteDataStringUNICODE((byte) 3, string.IsNullOrEmpty(WelderManufacturer.Address1) ? " " : WelderManufacturer.Address1);
            Thread.Sleep(sleep);
            ser.WriteDataStringUNICODE((byte) 4, string.IsNullOrEmpty(WelderManufacturer.Address2) ? " " : WelderManufacturer.Address2);
            Thread.Sleep(sleep);
            ser.WriteEndData();
        }
        // The logo id is sent as a short under tag 33, and only when it is set.
        if ((WelderManufacturer != null ? (WelderManufacturer.LogoId.HasValue ? 1 : 0) : 0) != 0)
            ser.WriteData((byte) 33, (short) WelderManufacturer.LogoId.Value);
        // Closes the outer struct opened at the start of the method.
        ser.WriteEndData();
    }

    /// <summary>
    /// Downloads in a fixed order with 100 ms pauses between steps. Each step issues its own
    /// SendData exchange.
    /// </summary>
    public virtual void PobierzUstawieniaPodstawowe()
    {
        PrzelaczOkno(5);
        PobierzUstawieniaGlobalne();
        Thread.Sleep(100);
        PobierzWlasciciel();
        Thread.Sleep(100);
        PobierzOperatorzy();
        Thread.Sleep(100);
        PobierzBudowy();
        Thread.Sleep(100);
        PobierzZajetoscPamieciZgrzewow();
        Thread.Sleep(100);
        PobierzWybranyZestaw();
        Thread.Sleep(100);
        PrzelaczOkno(0);
    }

    /// <summary>
    /// Reads a struct whose tags 1 and 2 are the used space and the capacity, both ushort.
    /// UsageText is reset to null.
    /// </summary>
    private void PobierzZajetoscPamieciZgrzewow() => Connection.SendData((() =>
    {
        SerializableStruct serializableStruct = BinarySerializer.Deserialize(Connection.Stream);
        RecordWelding.UsedSpace = serializableStruct.GetData<ushort>(1);
        RecordWelding.Capacity = serializableStruct.GetData<ushort>(2);
        RecordWelding.UsageText = null;
    }), (byte) 207);

    private void PobierzBudowy() => Connection.SendData((() =>
    {
        // Auto-fill is switched off while the list is cleared and refilled, and is switched back
        // on only after every received entry has been added.
        _constructionSiteList.AutoFillEmptyList = false;
        _constructionSiteList.Clear();
        // Each element of the received struct's Data is cast to a struct and becomes one
        // ConstructionSite.
        foreach (DataSerialized data in BinarySerializer.Deserialize(Connection.Stream).Data)
        {
            ConstructionSite constructionSite = new ConstructionSite();
            constructionSite.Deserialize(data.Cast<SerializableStruct>());
            _constructionSiteList.Add(constructionSite);
        }
        _constructionSiteList.AutoFillEmptyList = true;
    }), (byte) 36);

    /// <summary>
    /// Mirrors PobierzBudowy for operators, using byte code 31 and the same auto-fill handling.
    /// </summary>
    private void PobierzOperatorzy() => Connection.SendData((() =>
    {
        _welderOperatorList.AutoFillEmptyList = false;
        _welderOperatorList.Clear();
        foreach (DataSerialized data in BinarySerializer.Deserialize(Connection.Stream).Data)
        {
            WelderOperator welderOperator = new WelderOperator();
            welderOperator.Deserialize(data.Cast<SerializableStruct>());
            _welderOperatorList.Add(welderOperator);
        }
        _welderOperatorList.AutoFillEmptyList = true;
    }), (byte) 31);

    private void PobierzWlasciciel() => Connection.SendData((() =>
    {
        var data = BinarySerializer.Deserialize(Connection.Stream);
        WlascicielDeserialize(data);
    }), (byte) 21);

    /// <summary>
    /// Reads tags 1 to 3 as strings into the owner's two name lines and address line.
    /// </summary>
    public void WlascicielDeserialize(SerializableStruct data)
    {
        WelderOwner.Name1 = data.GetData<string>(1);
        WelderOwner.Name2 = data.GetData<string>(2);
        WelderOwner.Address1 = data.GetData<string>(3);
    }
    
    /// <summary>
    /// Writes the owner struct in the tag order that WlascicielDeserialize reads, replacing empty
    /// fields with a single space.
    /// </summary>
    public void WlascicielSerialize(BinarySerializer ser, byte id = 0, int sleep = 100)
    {
        ser.WriteBeginStruct(id);
        ser.WriteDataStringUNICODE((byte) 1, string.IsNullOrEmpty(WelderOwner.Name1) ? " " : WelderOwner.Name1);
        Thread.Sleep(sleep);
        ser.WriteDataStringUNICODE((byte) 2, string.IsNullOrEmpty(WelderOwner.Name2) ? " " : WelderOwner.Name2);
        Thread.Sleep(sleep);
        ser.WriteDataStringUNICODE((byte) 3, string.IsNullOrEmpty(WelderOwner.Address1) ? " " : WelderOwner.Address1);
        Thread.Sleep(sleep);
        ser.WriteEndData();
    }
    /// <summary>
    /// Uploads the owner, then the operators, then the sites, with 250 ms pauses between them.
    /// </summary>
    public virtual void WyslijUstawieniaPodstawowe()
    {
        PrzelaczOkno(5);
        WyslijWlasciciel();
        Thread.Sleep(250);
        WyslijOperatorzy();
        Thread.Sleep(250);
        WyslijBudowy();
        Thread.Sleep(250);
        PrzelaczOkno(0);
    }

    /// <summary>
    /// Sends the site count as one byte, which wraps above 255. Before each site it reads one byte
    /// from the stream and serializes the site only if that byte is 1. For example, with three
    /// sites and replies 1, 0, 1, only the first and third are sent.
    /// </summary>
    private void WyslijBudowy() => Connection.SendData((() =>
    {
        Connection.Stream.WriteByte((byte) ConstructionSiteList.Count);
        BinarySerializer ser = new BinarySerializer(Connection.Stream);
        foreach (IConstructionSite constructionSite in ConstructionSiteList)
        {
            if (Connection.Stream.ReadByte() == 1)
                ((ConstructionSite) constructionSite).Serialize(ser, sleep: 50);
        }
    }), (byte) 35);

    /// <summary>
    /// Uses the same count-then-handshake pattern as WyslijBudowy, for operators under byte code
    /// 30.
    /// </summary>
    private void WyslijOperatorzy() => Connection.SendData((() =>
    {
        Connection.Stream.WriteByte((byte) WelderOperatorList.Count);
        BinarySerializer ser = new BinarySerializer(Connection.Stream);
        foreach (IWelderOperator welderOperator in WelderOperatorList)
        {
            if (Connection.Stream.ReadByte() == 1)
                ((WelderOperator) welderOperator).Serialize(ser, sleep: 50);
        }
    }), (byte) 30);

    private void WyslijWlasciciel() => Connection.SendData((() =>
    {
        BinarySerializer ser = new BinarySerializer(Connection.Stream);
        // The owner struct is written with id 1.
        WlascicielSerialize(ser, 1);
    }), (byte) 20);

    /// <summary>
    /// Writes five raw bytes: year minus 2000, month, day, hour and minute. The year must lie
    /// between 2000 and 2255 to fit in a byte.
    /// </summary>
    private void WyslijDate() => Connection.SendData((() =>
    {
        var date = new byte[]
        {
            (byte) (this.WelderDate.Year - 2000),
            (byte) this.WelderDate.Month, 
            (byte) this.WelderDate.Day, 
            (byte) this.WelderDate.Hour, 
            (byte) this.WelderDate.Minute
        };
        Connection.Stream.Write(date, 0, 5);
    }), (byte) 10);

    /// <summary>
    /// Sends the date, then the settings set under byte code 58, then the global settings under
    /// byte code 53, pausing 200 ms between steps. SpyReport is called last.
    /// </summary>
    public void WyslijUstawieniaZaawansowane()
    {
        PrzelaczOkno(5);
        WyslijDate();
        Thread.Sleep(200);
        Connection.SendData((() =>
        {
            var ser = new BinarySerializer(Connection.Stream);
            ZestawSerialize(ser);
            // One byte is read back after the settings struct, and its value is not used.
            Connection.Stream.ReadByte();
        }), (byte) 58);
        Thread.Sleep(200);
        Connection.SendData((() =>
        {
            // Waits half a second inside the exchange before writing the global settings.
            Thread.Sleep(500);
            var ser = new BinarySerializer(Connection.Stream);
            SettingsGlobalSerialize(ser, 0);
        }), (byte) 53);
        Thread.Sleep(200);
        PrzelaczOkno(0);
        SpyReport();
    }
}
