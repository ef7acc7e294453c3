/*
 * Exchanges global device settings over the connection by encoding and decoding a tagged binary
 * struct whose numbered fields map to the software version, PIN options, contrast, language,
 * backlight and traceability. It also sends a one-byte window switch and reads the selected set
 * back from the stream.
 */
using System;
using System.Data;
using System.Net.Security;
using Syncfusion.UI.Xaml.Grid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace LanvaVo.Device
{
    public partial class ZEXN800Device : DeviceBase, ITextDevice, IProgressAction
    {
        public void PrzelaczOkno(byte id)
        {
            // Writes the id and then reads one reply byte, which is discarded.
            Connection.SendData(() =>
            {
                Connection.Stream.WriteByte(id);
                Connection.Stream.ReadByte();
            }, 5);
        }

        private void SettingsGlobalDeserialize(Services.SerializableStruct data)
        {
            // Field 5 holds three bytes, read as major, minor and build.
            SoftwareVersion = new Version(data.GetData<byte[]>(5)[0], data.GetData<byte[]>(5)[1], data.GetData<byte[]>(5)[2]);
            // The stored flag is the inverse of PinCodeOption, matching the negation when
            // serializing.
            Protection.PinCodeOption = !data.GetData<bool>(9);
            Protection.PinCodeOnOff = data.GetData<bool>(2);
            _otherSettings.Kontrast = data.GetData<byte>(3);
            _otherSettings.JezykIdx = data.GetData<byte>(1);
            _otherSettings.Podswietlenie = data.GetData<bool>(10);
            _otherSettings.TraceabilityEnabled = data.GetData<bool>(11);
        }

        private void SettingsGlobalSerialize(Services.BinarySerializer ser, byte id = 0)
        {
            ser.WriteBeginStruct(id);
            // Each version part is cast to byte, so values above 255 keep only their low byte.
            ser.WriteDataU8Array(5, new[] { (byte)SoftwareVersion.Major, (byte)SoftwareVersion.Minor, (byte)SoftwareVersion.Build });
            ser.WriteDataBool(9, !Protection.PinCodeOption);
            ser.WriteDataBool(2, Protection.PinCodeOnOff);
            ser.WriteDataU8(3, _otherSettings.Kontrast);
            // Field 8 is written but never read back by SettingsGlobalDeserialize.
            ser.WriteDataU8(8, (byte)DeviceType.DeviceBrand);
            ser.WriteDataU8(1, _otherSettings.JezykIdx);
            ser.WriteDataBool(10, _otherSettings.Podswietlenie);
            ser.WriteDataBool(11, _otherSettings.TraceabilityEnabled);
            ser.WriteEndData();
        }

        public virtual void PobierzWybranyZestaw()
        {
            Connection.SendData(() =>
            {
                // Decodes a whole struct from the stream and passes it to ZestawDeserialize.
                var ret = Services.BinarySerializer.Deserialize(Connection.Stream);
                ZestawDeserialize(ret);
            }, 59);
        }
    }
}
