/*
 * Device-level service commands for the ZEXN4000: logging name or serial changes, formatting weld
 * memory, running calibration, programming the Bluetooth name and downloading welds. Most commands
 * call PrzelaczOkno with a non-zero value, run one or more Connection.SendData calls that each
 * take a command code and a write/read callback on Connection.Stream, then call PrzelaczOkno(0).
 * Calibration uses command 202, and the value in struct field 1 selects the action: 2 sets the
 * voltage, 1 is sent by StartKalibracja after the voltage, 0 is sent by StopKalibracja, and 3
 * sends corrections. CalibrationMode.Activated and _stopCalibrationPending are shared between the
 * start and stop calls.
 */
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using System.Threading;

namespace LanvaVo.Device
{
    public partial class ZEXN4000Device : DeviceBase
    {
        private void SpyReport()
        {
            var previousDeviceInformation = _savedSettings;
            // Rebuilds the saved serial text in the same format as SerialNumber.Text, so the two
            // strings compare equal when nothing changed.
            var previousSerialNumber = WelderSerialNumber.ToString((int)previousDeviceInformation.Number, previousDeviceInformation.ProductionDate.Year, previousDeviceInformation.Format);
            if (previousDeviceInformation.Name != Name ||
              previousSerialNumber != SerialNumber.Text)
            {
                var log = string.Format("Device {0} sn: {1} model: {2} changed", DeviceType.DeviceBrand, previousSerialNumber, previousDeviceInformation.Name);
                // Only the parts that differ are appended, for example "Device X sn: A model: B
                // changed sn to: C" when only the serial changed.
                log = previousSerialNumber != SerialNumber.Text ? log + " sn to: " + SerialNumber.Text : log;
                log = previousDeviceInformation.Name != Name ? log + " model to: " + Name : log;
                Services.RemoteFunctions.Current.AddUserActivity(log);

                // Copies the current values into previousDeviceInformation so the next comparison
                // starts from them.
                previousDeviceInformation.Name = Name;
                previousDeviceInformation.Number = SerialNumber.Number;
                previousDeviceInformation.ProductionDate = SerialNumber.ManufactureDate;
                previousDeviceInformation.Format = SerialNumber.Format;

            }

        }

        public virtual void FormatPamieciZgrzewow()
        {
            PrzelaczOkno(5);

            // Command 206 writes a single byte 1 and then reads one reply byte.
            Connection.SendData(() =>
            {

                Connection.Stream.WriteByte(1);
                Connection.Stream.ReadByte();
            }, 206);

            PrzelaczOkno(0);
        }

       public void StartKalibracja()
        {
            // The flag is set and announced before any traffic, so StopKalibracja can act even
            // while the start packets are still being sent.
            CalibrationMode.Activated = true;
            NotifyPropertyChanged(nameof(CalibrationMode));
            PrzelaczOkno(0x7b);

            Thread.Sleep(200);

            Connection.SendData(() =>
            {
                var serializer = new BinarySerializer(Connection.Stream);

                serializer.WriteBeginStruct(0);
                serializer.WriteDataU8(1, 2);
                // The voltage is sent in tenths, so 23.5 becomes 235.
                serializer.WriteDataU16(2, (ushort)(WeldingPower.RequestedVoltage * 10));
                serializer.WriteEndData();

                Thread.Sleep(200);

            }, 202);


            Connection.SendData(() =>
            {
                var serializer = new BinarySerializer(Connection.Stream);

                serializer.WriteBeginStruct(0);
                serializer.WriteDataU8(1, 1);
                serializer.WriteEndData();

                Thread.Sleep(500);

            }, 202);

            // Refreshes the readings after the device has had time to act on the start packet.
            PobierzAktualneParametry();

        }

        public void StopKalibracja()
        {
            // prevent multiple threads call this method
            if (_stopCalibrationPending)
                return;

            // if not pending, might it be already stopped?
            if (!CalibrationMode.Activated)
                return;

            _stopCalibrationPending = true;

            // Sends action 0 in field 1, the same structure StartKalibracja uses with values 2 and
            // 1.
            Connection.SendData(() =>
            {
                var serializer = new BinarySerializer(Connection.Stream);

                serializer.WriteBeginStruct(0);
                serializer.WriteDataU8(1, 0);
                serializer.WriteEndData();

                Thread.Sleep(500);

            }, 202);

            // Polls while power is above 10. tryCount is tested from 60 down to 1, so there are at
            // most 60 polls about 250 ms apart, roughly 15 s plus call time, before giving up.
            int tryCount = 60;
            while ((WeldingPower.Power > 10) && (tryCount-- > 0))
            {
                PobierzAktualneParametry();
                Thread.Sleep(250);
            }

            // The pending flag is cleared only after the wait, so calls made during polling return
            // early.
            PrzelaczOkno(0);
            _stopCalibrationPending = false;

            CalibrationMode.Activated = false;
            NotifyPropertyChanged(nameof(CalibrationMode));
        }

        public void UstawNapiecieKalibracji()
        {
            Connection.SendData(() =>
            {
                var serializer = new BinarySerializer(Connection.Stream);

                serializer.WriteBeginStruct(0);
                serializer.WriteDataU8(1, 2);
                serializer.WriteDataU16(2, (ushort)(WeldingPower.RequestedVoltage * 10));
                serializer.WriteEndData();

            }, 202);
        }

        public void UstawKorektyKalibracji()
        {
            Connection.SendData(() =>
            {
                var serializer = new BinarySerializer(Connection.Stream);

                serializer.WriteBeginStruct(0);
                serializer.WriteDataU8(1, 3);
                // Fields 2 to 4 are sent as signed bytes and fields 5 and 6 as unsigned bytes, so
                // corrections must fit those ranges.
                serializer.WriteDataS8(2, (sbyte)WeldingPower.VoltageCorrection);
                serializer.WriteDataS8(3, (sbyte)WeldingPower.CurrentCorrection);
                serializer.WriteDataS8(4, (sbyte)InputPower.VoltageCorrection);
                serializer.WriteDataU8(5, (byte)Temperatures.OutsideCorrection);
                serializer.WriteDataU8(6, (byte)Temperatures.TransformerCorrection);
                serializer.WriteEndData();

            }, 202);
        }



        public void ProgramujBluetooth()
        {
            PrzelaczOkno(5);
            Thread.Sleep(100);

            // The year is reduced to two digits, for example Name "ZX", number 123 and year 2021
            // give "ZX 123-21".
            var btName = string.Format("{0} {1}-{2}", Name, SerialNumber.Number, SerialNumber.ManufactureYear % 100);

            Connection.SendData(() =>
           {

               var serializer = new BinarySerializer(Connection.Stream);

               serializer.WriteBeginStruct(0);
               serializer.WriteDataStringACSII(1, btName);
               serializer.WriteEndData();

               // Waits 7 s before reading the one reply byte.
               Thread.Sleep(7000);
               var reply = Connection.Stream.ReadByte();

           }, 209);

            PrzelaczOkno(0);
        }

        public void DownloadWelds()
        {
            PrzelaczOkno(5);

            Connection.SendData(() =>
            {
                // Command 40 returns structured data, which ParseWelds turns into the list stored
                // in WeldList.
                var welds = BinarySerializer.Deserialize(Connection.Stream);
                WeldList = ParseWelds(welds);


            }, 40);

            PrzelaczOkno(0);
        }


    }
}
