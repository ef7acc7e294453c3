/*
 * Moves welder settings between this program and the device over Connection. Each operation calls
 * Connection.SendData with a command byte and a callback. The callback either deserializes a
 * BinarySerializer message from Connection.Stream into device properties, or writes values and raw
 * bytes to the stream. PobierzUstawieniaPodstawowe runs a fixed sequence of reads.
 * WyslijUstawieniaPodstawowe and WyslijUstawieniaZaawansowane run sequences of writes and then set
 * Initialized. Steps are separated by Thread.Sleep pauses.
 */
using Microsoft.Practices.Unity;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace LanvaVo.Device
{
    public partial class ZEXN800Device : DeviceBase, ITextDevice, IProgressAction
    {
        /// <summary>
        /// Writes one struct tagged with id whose fields are numbered entries. Nested structs 23,
        /// 27, 28 and 29 are each closed by their own WriteEndData, and the final WriteEndData
        /// closes the outer struct. Several fields are written only when their source value is
        /// non-null or the firmware is new enough, so the set of IDs sent varies between devices.
        /// </summary>
        void ZestawSerialize(BinarySerializer ser, byte id = 0)
        {
            ser.WriteBeginStruct(id);
            ser.WriteDataStringACSII(1, Name); Thread.Sleep(100);
            ser.WriteDataU16(2, (UInt16)SerialNumber.Number);
            CalibrationDates.Date.Serialize(ser, 3);
            CalibrationDates.ValidityDate.Serialize(ser, 4);
            ((WelderSerialNumber)SerialNumber).ManufactureDate.Serialize(ser, 5); Thread.Sleep(100);
            ser.WriteDataS8(6, (sbyte)WeldingPower.VoltageCorrection);
            ser.WriteDataS8(7, (sbyte)WeldingPower.CurrentCorrection);
            ser.WriteDataU16(8, _otherSettings.PradZwarcia);
            byte deviceModel = DeviceModelAdapter[DeviceType.DeviceModel];
            ser.WriteDataU8(9, deviceModel);
            ser.WriteDataBool(10, RecordWelding.Enabled);
            ser.WriteDataBool(11, RecordWelding.Traceability);
            ser.WriteDataBool(12, RecordWelding.Location);
            ser.WriteDataS8(16, (sbyte)InputPower.VoltageCorrection);
            ser.WriteDataBool(17, Cooling.Cooling); Thread.Sleep(100);
            ser.WriteDataStringACSII(18, SerialNumber.Format); Thread.Sleep(100);
            ser.WriteDataBool(19, _otherSettings.Akumulator);
            ser.WriteDataU8(21, (byte)Temperatures.OutsideCorrection);
            // The cable length is sent in tenths, so a length of 2.5 goes out as 25.
            ser.WriteDataU8(22, (byte)(Cables.Length * 10));

            // Version.CompareTo makes 1.0.36 and anything later qualify, while 1.0.35 gets no
            // struct 23 at all.
            if (SoftwareVersion >= new Version(1, 0, 36))
            {
                ser.WriteBeginStruct(23); //Ustawienia zaawansowane
                ser.WriteDataDouble(1, _otherSettings.Rp);
                ser.WriteDataDouble(2, _otherSettings.KorektaSieci);
                ser.WriteDataU8(3, WeldingPowerLimits.MaxCurrent);
                ser.WriteDataU8(4, WeldingPowerLimits.MaxVoltage);
                ser.WriteDataU8(5, WeldingPowerLimits.MinVoltage);
                ser.WriteEndData();
            }

            ser.WriteDataU8(24, (byte)Temperatures.TransformerCorrection);
            // Field 25 is a three-way value. It is omitted when GpsOnOff is null and is Disabled
            // when GpsOnOff is false. When GpsOnOff is true it is On or Off, following
            // RecordWelding.Location.
            if (GpsOnOff != null)
                ser.WriteDataU8(25, GpsOnOff == false ? (byte)ThreeState.Disabled : RecordWelding.Location ? (byte)ThreeState.On : (byte)ThreeState.Off);
            if (VerifyWeldFitting?.VerifyWeldFitting != null)
                ser.WriteDataBool(26, VerifyWeldFitting.VerifyWeldFitting.Value);
            // The range is sent as a nested struct so Min and Max travel under their own IDs 1 and
            // 2.
            if (Temperatures.OutsideRange != null)
            {
                ser.WriteBeginStruct(27);
                ser.WriteData(1, Temperatures.OutsideRange.Min);
                ser.WriteData(2, Temperatures.OutsideRange.Max);
                ser.WriteEndData();
            }

            Thread.Sleep(100);
            if (WelderManufacturer != null)
            {
                ser.WriteBeginStruct(28);
                // Null or empty texts are replaced by a single space, so each of the three fields
                // is always written with some content.
                ser.WriteDataStringUNICODE(1, string.IsNullOrEmpty(WelderManufacturer.Name1) ? " " : WelderManufacturer.Name1);
                ser.WriteDataStringUNICODE(2, string.IsNullOrEmpty(WelderManufacturer.Name2) ? " " : WelderManufacturer.Name2);
                ser.WriteDataStringUNICODE(3, string.IsNullOrEmpty(WelderManufacturer.Address1) ? " " : WelderManufacturer.Address1);
                ser.WriteEndData();
            }
            Thread.Sleep(100);
            if (WeldingModes != null)
            {
                ser.WriteBeginStruct(29);
                ser.WriteBeginStruct(1);
                ser.WriteData(1, WeldingModes.Manually);
                ser.WriteData(2, WeldingModes.Scanner);
                ser.WriteData(3, WeldingModes.Barcode);
                ser.WriteData(4, WeldingModes.AsPrevious);
                ser.WriteEndData();
                // GetValueOrDefault sends the type's default for any selection flag that is unset,
                // rather than leaving the field out.
                ser.WriteData(2, WelderOperatorList.OperatorSelection.GetValueOrDefault());
                ser.WriteData(3, ConstructionSiteList.ConstructionSiteSelection.GetValueOrDefault());
                ser.WriteData(4, CalibrationDates.WeldAfterCalibration.GetValueOrDefault());
                ser.WriteData(5, WelderDate.CanEditDate.GetValueOrDefault());
                ser.WriteData(6, WelderDate.CanEditTime.GetValueOrDefault());
                // This ID 26 is written inside struct 29, separate from the top-level field 26
                // written earlier.
                if (VerifyWeldFitting?.PowerSourceMessage != null)
                    ser.WriteDataBool(26, VerifyWeldFitting.PowerSourceMessage.Value);
                if (VerifyWeldFitting?.AlignerMessage != null)
                    ser.WriteDataBool((byte)WorkingSettings.KomunikatPozycjonera, VerifyWeldFitting.AlignerMessage.Value);
                ser.WriteEndData();
            }
            ser.WriteEndData();
        }

        /// <summary>
        /// Command 70. WeldingVoltageChangeSpeed is assigned only when the reply contains field 10.
        /// Otherwise it keeps its previous value, which may be null.
        /// </summary>
        void ReadVoltageControlSpeed() => Connection.SendData(() =>
        {
            var message = BinarySerializer.Deserialize(Connection.Stream);
            if (message.ExistsID(10))
            {
                WeldingVoltageChangeSpeed = this.WeldingPower;
                WeldingVoltageChangeSpeed.Speed = message.GetData<byte>(10);
                WeldingVoltageChangeSpeed.SpeedList = VoltageChangeSpeed.SpeedList;
            }
        }, (byte)70);

        /// <summary>
        /// Command 71 is skipped entirely when no voltage change speed is held, for example when an
        /// earlier read found no field 10.
        /// </summary>
        void SendVoltageControlSpeed()
        {
            if (WeldingVoltageChangeSpeed != null)
                Connection.SendData(() =>
                {
                    BinarySerializer ser = new BinarySerializer(Connection.Stream);
                    ser.WriteBeginStruct(1);
                    ser.WriteData(10, (byte)WeldingVoltageChangeSpeed.Speed);
                    ser.WriteEndData();
                }, (byte)71);
        }

        /// <summary>
        /// The reads run one after another, each a separate command, with a 100 ms pause between
        /// them. The voltage speed is read last.
        /// </summary>
        public virtual void PobierzUstawieniaPodstawowe()
        {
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
            ReadVoltageControlSpeed();
            Thread.Sleep(100);
        }

        private void PobierzZajetoscPamieciZgrzewow()
        {
            Connection.SendData(() =>
            {
                var message = BinarySerializer.Deserialize(Connection.Stream);
                // Capacity is fixed at 700 and used space comes from field 1. The percentage text
                // is built only when the reply contains field 3.
                RecordWelding.Capacity = 700;
                RecordWelding.UsedSpace = message.GetData<UInt16>(1);
                RecordWelding.UsageText = null;
                if (message.ExistsID(3))
                {
                    var value = message.GetData<double>(3);
                    // Values below 1 keep one decimal and others are rounded, so 0.45 shows as
                    // 0.5% and 12.3 shows as 12%.
                    if (value < 1) RecordWelding.UsageText = $"{value:F1}%";
                    else RecordWelding.UsageText = $"{value:F0}%";
                }
            }, (byte)207);
        }

        void PobierzBudowy()
        {
            Connection.SendData(() =>
            {
                // AutoFillEmptyList is switched off while the list is cleared and refilled from
                // the reply, then switched back on.
                _constructionSiteList.AutoFillEmptyList = false;
                _constructionSiteList.Clear();
                var structData = BinarySerializer.Deserialize(Connection.Stream);
                // Each entry of the reply's Data becomes one ConstructionSite, in reply order.
                foreach (var ss in structData.Data)
                {
                    var s = new ConstructionSite();
                    s.Deserialize(ss.Cast<SerializableStruct>());
                    _constructionSiteList.Add(s);
                }
                _constructionSiteList.AutoFillEmptyList = true;
            }, (byte)36);
        }

        void PobierzOperatorzy()
        {
            Connection.SendData(() =>
            {
                // Same pattern as the site list: auto-fill is off while the list is rebuilt from
                // the reply.
                _welderOperatorList.AutoFillEmptyList = false;
                _welderOperatorList.Clear();
                var structData = BinarySerializer.Deserialize(Connection.Stream);
                foreach (var so in structData.Data)
                {
                    var s = new WelderOperator();
                    s.Deserialize(so.Cast<SerializableStruct>());
                    _welderOperatorList.Add(s);
                }
                _welderOperatorList.AutoFillEmptyList = true;
            }, (byte)31);
        }

        void PobierzWlasciciel()
        {
            Connection.SendData(() =>
            {
                var message = BinarySerializer.Deserialize(Connection.Stream);
                this.WlascicielDeserialize(message);
            }, (byte)21);
        }

        public void ReadLog()
        {
            // The null-conditional call makes this a no-op when there is no connection.
            Connection?.SendData(() =>
            {
                var message = BinarySerializer.Deserialize(Connection.Stream);
                if (message.ExistsID(1))
                {
                    // The text from field 1 is appended to Logs rather than replacing it, and
                    // listeners are notified only when text arrived.
                    Logs += message.GetData<string>(1);
                    NotifyPropertyChanged("Logs");
                }
            }, (byte)250);
        }

        public void PobierzStatystyki()
        {
            Connection.SendData(() =>
            {
                var message = BinarySerializer.Deserialize(Connection.Stream);
                // A reply with no fields leaves Statistics unchanged and raises no notification.
                if (message.Data.Count > 0)
                {
                    Statistics.Deserialize(message);
                    NotifyPropertyChanged("Statistics");
                }
            }, (byte)211);
        }

        /// <summary>
        /// The reply is a 32-bit length followed by that many raw bytes. buff is filled inside the
        /// callback, so the method returns null if the callback did not run.
        /// </summary>
        public byte[] PobierzPamiecZgrzewow()
        {
            byte[] buff = null;
            Connection.SendData(() =>
            {
                var count = (UInt32)Connection.Stream.ReadUint32();
                buff = Connection.Stream.ReadBuff((int)count);
            }, (byte)212);
            return buff;
        }

        /// <summary>
        /// Owner, operators and construction sites are sent in that order, 250 ms apart, before
        /// Initialized is set.
        /// </summary>
        public virtual void WyslijUstawieniaPodstawowe()
        {
            WyslijWlasciciel(); Thread.Sleep(250);
            WyslijOperatorzy(); Thread.Sleep(250);
            WyslijBudowy(); Thread.Sleep(250);
            Initialized = true;
        }

        private void WyslijBudowy()
        {
            Connection.SendData(() =>
            {
                // The protocol first sends the item count as one byte. Before each item the device
                // answers one byte, and only an answer of 1 makes the item get serialized. Any
                // other answer skips that item but still moves to the next one.
                Connection.Stream.WriteByte((byte)ConstructionSiteList.Count);
                var ser = new BinarySerializer(Connection.Stream);
                foreach (var constructionSite in ConstructionSiteList)
                {
                    var v = Connection.Stream.ReadByte();
                    if (v == 1)
                    {
                        ((ConstructionSite)constructionSite).Serialize(ser, 0, 50);
                        Thread.Sleep(100);
                    }
                }
            }, (byte)35);
        }

        private void WyslijOperatorzy()
        {
            Connection.SendData(() =>
            {
                // Same handshake as the site upload: a count byte, then one device byte per
                // operator deciding whether it is sent.
                Connection.Stream.WriteByte((byte)WelderOperatorList.Count);
                var ser = new BinarySerializer(Connection.Stream);
                foreach (var welderOperator in WelderOperatorList)
                {
                    var v = Connection.Stream.ReadByte();
                    if (v == 1)
                    {
                        ((WelderOperator)welderOperator).Serialize(ser, 0, 50);
                        Thread.Sleep(100);
                    }

                }
            }, (byte)30);
        }

        private void WyslijWlasciciel() {
            Connection.SendData(() => {
                var ser = new BinarySerializer(Connection.Stream);
                this.WlascicielSerialize(ser, 1);
            }, (byte)20);
        }

        private void WyslijDate()
        {
            Connection.SendData(() => {
                // Five bytes are sent: year minus 2000, then month, day, hour and minute. Seconds
                // are not sent.
                var buff = new byte[] { (byte)(WelderDate.Year - 2000), (byte)WelderDate.Month, (byte)WelderDate.Day, (byte)WelderDate.Hour, (byte)WelderDate.Minute };
                Connection.Stream.Write(buff, 0, 5);
            }, (byte)10);
        }

        /// <summary>
        /// Date, global parameters, the settings set and voltage speed are sent in that order, with
        /// 250 ms pauses. SpyReport follows, and only then is Initialized set.
        /// </summary>
        public void WyslijUstawieniaZaawansowane()
        {
            WyslijDate(); Thread.Sleep(250);
            WyslijParametryGlobalne(); Thread.Sleep(250);
            WyslijZestaw(); Thread.Sleep(250);
            SendVoltageControlSpeed(); Thread.Sleep(250);
            SpyReport();
            Initialized = true;
        }
    }
}
