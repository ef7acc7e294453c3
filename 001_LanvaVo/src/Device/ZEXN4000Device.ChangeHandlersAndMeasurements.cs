/*
 * Keeps a ZEXN4000 device's record-welding options, error texts and correction counters in step
 * with property changes, and moves measurements, settings and corrections over the device
 * connection. Property-change handlers react to the model, the RecordWelding flags and the
 * software version, and the version also decides which record fields may be configured. User
 * correction actions only bump per-quantity counters. WriteCorrections later sends and drains
 * those counters, and ReadMeasurements polls live values only while CorrectionsQueue is zero, so
 * pending writes take precedence over reads. Each exchange runs in a callback handed to Connection
 * that reads or writes Connection.Stream and then raises change notifications.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using LanvaVo.Services;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace LanvaVo.Device
{
    public partial class ZEXN4000Device : DeviceBase
    {
        /// <summary>
        /// Reacts only to DeviceModel changes; any other property name on the sender is ignored.
        /// </summary>
        private void DeviceTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DeviceModel"))
            {
                // Recording is enabled just for models whose name starts with "ZEEN"; any other
                // model disables it.
                RecordWelding.Enabled = DeviceType.DeviceModel.ToString().StartsWith("ZEEN");
                // Recomputed here because the allowed list depends on Enabled, which was just set.
                UpdateRecordWeldingCanConfigure();
            }
        }

        /// <summary>
        /// Builds the list of record options the user may configure and replaces CanConfigure with
        /// it. Example: enabled with version 2.2.6 gives Location and Traceability, 2.2.7 or later
        /// adds InfoText and OutputEnergy, and when disabled the list is empty.
        /// </summary>
        private void UpdateRecordWeldingCanConfigure()
        {
            List<string> allowedValues = new List<string>();
            if (RecordWelding.Enabled)
            {
                allowedValues.Add("Location");
                allowedValues.Add("Traceability");

                if (SoftwareVersion >= Version.Parse("2.2.7"))
                {
                    allowedValues.Add("InfoText");
                    allowedValues.Add("OutputEnergy");
                }
            }

            RecordWelding.CanConfigure = allowedValues;
        }

        /// <summary>
        /// Handles one RecordWelding property name per call; the separate if blocks send each name
        /// only to its own branch.
        /// </summary>
        private void RecordWeldingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Location") ||
                e.PropertyName.Equals("OutputEnergy"))
            {
                // The list is rebuilt by reflection from every public property of IZexn4000Weld,
                // then the two optional fields are removed when switched off, so a change to
                // either flag re-checks both.
                WeldRecordPropertyNameList = typeof(IZexn4000Weld).GetProperties().Select(pi => pi.Name).ToList();

                if (!RecordWelding.Location)
                    WeldRecordPropertyNameList.Remove("Location");
                if (!RecordWelding.OutputEnergy)
                    WeldRecordPropertyNameList.Remove("OutputEnergy");
            }

            if (e.PropertyName.Equals("Traceability"))
            {
                // The database service is resolved when traceability is recorded or the access
                // control reports service access; otherwise it is set to null.
                TraceabilityDataBase =
                    RecordWelding.Traceability || _accessControl.IsService
                        ? ServiceLocator.Current.GetInstance<ITraceabilityDataBase>()
                        : null;

                // The update button is shown exactly when a traceability database is present.
                VisibilityManager.UpdateTraceabilityButton.Visible =
                    TraceabilityDataBase != null
                    ? System.Windows.Visibility.Visible
                    : System.Windows.Visibility.Collapsed;
            }

            if (e.PropertyName.Equals("Enabled"))
            {
                // Clears the list in place rather than calling UpdateRecordWeldingCanConfigure, so
                // this path applies no version check and offers only Location and Traceability
                // when enabled.
                RecordWelding.CanConfigure.Clear();

                if (!RecordWelding.Enabled)
                {
                    // Disabling switches off each of the listed record options.
                    RecordWelding.WeatherCondition = false;
                    RecordWelding.AreaProtection = false;
                    RecordWelding.Location = false;
                    RecordWelding.Traceability = false;
                    RecordWelding.InfoText = false;
                }
                else
                {
                    // Enabling switches on weather and area protection; the other options keep
                    // their values and only become configurable.
                    RecordWelding.WeatherCondition = true;
                    RecordWelding.AreaProtection = true;
                    RecordWelding.CanConfigure.Add("Location");
                    RecordWelding.CanConfigure.Add("Traceability");
                }

                // Raised once for the whole RecordWelding object so bindings re-read all its
                // flags.
                NotifyPropertyChanged("RecordWelding");
            }
        }

        /// <summary>
        /// The null-conditional check treats a null property name as no match instead of throwing.
        /// </summary>
        private void SoftwareVersionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName?.Equals("SoftwareVersion") == true)
            {
                // The three-entry table is the default; for 2.2.6 or later it is replaced by a
                // four-entry table that adds code 3 and uses different texts for codes 1 and 2.
                // Example: version bytes 2, 2, 6 give 2.2.6, which selects the newer table.
                ErrorDescription = new Dictionary<int, string> {
                    { 0, Resources.Lang.MARK_OK },
                    { 1, Resources.Lang.MARK_BREAK_T1 },
                    { 2, Resources.Lang.MARK_BREAK_T2 },
                };

                if (SoftwareVersion >= Version.Parse("2.2.6"))
                {
                    ErrorDescription = new Dictionary<int, string> {
                        { 0, Resources.Lang.MARK_OK },
                        { 1, Resources.Lang.MARK_ERROR_1 },
                        { 2, Resources.Lang.MARK_ERROR_2 },
                        { 3, Resources.Lang.MARK_ERROR_3 },
                    };
                }
            }
        }

        /// <summary>
        /// Counts a pending correction per measured quantity; increase and decrease of the same
        /// quantity share one counter, so the counter records that a send is due, not its
        /// direction.
        /// </summary>
        private void EnqueueCorrectionUpdate(DeviceAction deviceAction)
        {
            switch (deviceAction)
            {
                case DeviceAction.IncreaseInputVoltageCorrection:
                case DeviceAction.DecreaseInputVoltageCorrection:
                    InputPower.VoltageCorrectionQueue++;
                    NotifyPropertyChanged("InputPower");
                    break;

                case DeviceAction.IncreaseWeldingVoltageCorrection:
                case DeviceAction.DecreaseWeldingVoltageCorrection:
                    WeldingPower.VoltageCorrectionQueue++;
                    NotifyPropertyChanged("WeldingPower");
                    break;

                case DeviceAction.IncreaseWeldingCurrentCorrection:
                case DeviceAction.DecreaseWeldingCurrentCorrection:
                    WeldingPower.CurrentCorrectionQueue++;
                    NotifyPropertyChanged("WeldingPower");
                    break;

                case DeviceAction.IncreaseOutsideTemperatureCorrection:
                case DeviceAction.DecreaseOutsideTemperatureCorrection:
                    Temperatures.OutsideCorrectionQueue++;
                    NotifyPropertyChanged("Temperatures");
                    break;

                case DeviceAction.IncreaseTransformerTemperatureCorrection:
                case DeviceAction.DecreaseTransformerTemperatureCorrection:
                    Temperatures.TransformerCorrectionQueue++;
                    NotifyPropertyChanged("Temperatures");
                    break;

                // The requested welding voltage is queued only while calibration mode is active;
                // otherwise the action has no effect.
                case DeviceAction.SetRequestedWeldingVoltage:
                    if (CalibrationMode.Activated)
                    {
                        WeldingPowerSettings.RequestedVoltageCorrectionQueue++;
                        NotifyPropertyChanged("WeldingPowerSettings");
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads measurements from microcontroller.
        /// It exchanges data with microcontroller if only no corrections need to be sent.
        /// </summary>
        private void ReadMeasurements()
        {
            // Skips polling entirely while any correction is waiting, leaving the exchange to
            // WriteCorrections.
            if (CorrectionsQueue == 0)
            {
                PobierzAktualneParametry();
                PobierzPamiecRAM();
            }
        }

        /// <summary>
        /// Sends corrections possibly inputted by user.
        /// </summary>
        private void WriteCorrections()
        {
            // Captured once so every counter below sees the same mode; a pending stop counts as
            // not calibrating.
            bool calibrationMode = CalibrationMode.Activated && !_stopCalibrationPending;

            // The requested voltage has priority: while it is pending, the other corrections wait
            // for a later call.
            if (WeldingPowerSettings.RequestedVoltageCorrectionQueue > 0)
            {
                // The voltage is sent only if calibration mode is still on, but the counter is
                // decremented either way.
                if (CalibrationMode.Activated)
                    UstawNapiecieKalibracji();
                WeldingPowerSettings.RequestedVoltageCorrectionQueue -= 1;
                // Collapses the counter to 1 or 0. Example: 3 becomes 2 and then 1 while
                // calibrating, but 0 if calibration is off or stopping; 1 becomes 0.
                WeldingPowerSettings.RequestedVoltageCorrectionQueue = WeldingPowerSettings.RequestedVoltageCorrectionQueue > 0 && calibrationMode ? 1 : 0;
                NotifyPropertyChanged("WeldingPowerSettings");
            }
            else if (CorrectionsQueue > 0)
            {
                // One call sends all corrections together, so every counter is decremented
                // afterwards, including those already at zero.
                UstawKorektyKalibracji();

                // A counter at 0 drops to -1 and the next line resets it to 0, so the counters
                // never stay negative.
                Temperatures.TransformerCorrectionQueue -= 1;
                Temperatures.TransformerCorrectionQueue = Temperatures.TransformerCorrectionQueue > 0 && calibrationMode ? 1 : 0;

                Temperatures.OutsideCorrectionQueue -= 1;
                Temperatures.OutsideCorrectionQueue = Temperatures.OutsideCorrectionQueue > 0 && calibrationMode ? 1 : 0;

                InputPower.VoltageCorrectionQueue -= 1;
                InputPower.VoltageCorrectionQueue = InputPower.VoltageCorrectionQueue > 0 && calibrationMode ? 1 : 0;

                WeldingPower.VoltageCorrectionQueue -= 1;
                WeldingPower.VoltageCorrectionQueue = WeldingPower.VoltageCorrectionQueue > 0 && calibrationMode ? 1 : 0;

                WeldingPower.CurrentCorrectionQueue -= 1;
                WeldingPower.CurrentCorrectionQueue = WeldingPower.CurrentCorrectionQueue > 0 && calibrationMode ? 1 : 0;

                NotifyPropertyChanged("Temperatures");
                NotifyPropertyChanged("InputPower");
                NotifyPropertyChanged("WeldingPower");
            }
        }

        /// <summary>
        /// Reads one unsigned 16-bit value from the stream as the free welder memory and announces
        /// the change.
        /// </summary>
        public virtual void PobierzPamiecRAM()
        {
            Connection.SendDataIfIdle(() =>
            {
                WelderMemory.Free = Connection.Stream.ReadUint16();
                NotifyPropertyChanged("WelderMemory");
            }, 200);
        }

        public virtual void PobierzAktualneParametry()
        {
            Connection.SendDataIfIdle(() =>
            {
                // The reply is a structured record whose fields are looked up by numeric id;
                // temperatures and welding values are rounded to one decimal place.
                SerializableStruct recvAktualneParametry = BinarySerializer.Deserialize(Connection.Stream);
                Temperatures.Outside = Math.Round(recvAktualneParametry.GetData<double>((byte)1), 1);
                Temperatures.Inside = Math.Round(recvAktualneParametry.GetData<double>((byte)2), 1);
                Temperatures.Transformer = Math.Round(recvAktualneParametry.GetData<double>((byte)3), 1);
                InputPower.Voltage = recvAktualneParametry.GetData<ushort>((byte)4);
                InputPower.Frequency = (double)recvAktualneParametry.GetData<byte>((byte)5);
                WeldingPower.Voltage = Math.Round(recvAktualneParametry.GetData<double>((byte)6), 1);
                WeldingPower.Current = Math.Round(recvAktualneParametry.GetData<double>((byte)7), 1);
                // Power is the rounded voltage times the rounded current, rounded to a whole
                // number. Example: 39.5 V and 20.0 A give 790.
                WeldingPower.Power = Math.Round(WeldingPower.Voltage * WeldingPower.Current);
                // Uses field 9 when the record has it; otherwise resistance is voltage over
                // current, and that double division yields infinity or NaN when current is 0.
                WeldingPower.Resistance = recvAktualneParametry.ExistsID(9) ?
                    Math.Round(recvAktualneParametry.GetData<double>((byte)9), 1) :
                    WeldingPower.Voltage / WeldingPower.Current;

                // When input voltage reads below 0.1, the readings taken above are cleared to zero
                // before notification, while Power and Resistance keep their computed values.
                if (InputPower.Voltage < 0.1)
                {
                    Temperatures.Outside = 0;
                    Temperatures.Inside = 0;
                    Temperatures.Transformer = 0;
                    InputPower.Voltage = 0;
                    InputPower.Frequency = 0;
                    WeldingPower.Voltage = 0;
                    WeldingPower.Current = 0;
                }

                NotifyPropertyChanged("Temperatures");
                NotifyPropertyChanged("InputPower");
                NotifyPropertyChanged("WeldingPower");
            }, 205);
        }

        public virtual void PobierzUstawieniaGlobalne()
        {
            // The callback deserializes the reply record and applies it through
            // SettingsGlobalDeserialize.
            Connection.SendData(() =>
            {
                SerializableStruct recvUstawieniaGlobalne = BinarySerializer.Deserialize(Connection.Stream);
                SettingsGlobalDeserialize(recvUstawieniaGlobalne);
            }, 50);
        }

        private void SettingsGlobalDeserialize(SerializableStruct data)
        {
            // Field 5 holds three bytes read as major, minor and build of the software version.
            SoftwareVersion = new Version(
                data.GetData<byte[]>((byte)5)[0],
                data.GetData<byte[]>((byte)5)[1],
                data.GetData<byte[]>((byte)5)[2]
                );

            _otherSettings.JezykIdx = data.GetData<byte>((byte)1);
            // Field 9 is stored inverted relative to PinCodeOption, and a record without field 9
            // leaves the option off.
            Protection.PinCodeOption = data.ExistsID(9) ? !data.GetData<bool>((byte)9) : false;
            Protection.PinCodeOnOff = data.GetData<bool>((byte)2);
            _otherSettings.Kontrast = data.GetData<byte>((byte)3);
        }

        /// <summary>
        /// Writes the same field layout that SettingsGlobalDeserialize reads, adds the brand as
        /// field 8 and inverts PinCodeOption back for field 9.
        /// </summary>
        private void SettingsGlobalSerialize(BinarySerializer ser, byte id = 0)
        {
            ser.WriteBeginStruct(id);
            ser.WriteDataU8Array((byte)5, new byte[3] { (byte)SoftwareVersion.Major, (byte)SoftwareVersion.Minor, (byte)SoftwareVersion.Build });
            ser.WriteDataU8(1, _otherSettings.JezykIdx);
            ser.WriteDataBool(2, Protection.PinCodeOnOff);
            ser.WriteDataU8(3, _otherSettings.Kontrast);
            ser.WriteDataU8(8, (byte)DeviceType.DeviceBrand);
            ser.WriteDataBool(9, !Protection.PinCodeOption);
            ser.WriteEndData();
        }

        public void PrzelaczOkno(byte id)
        {
            // Writes the id byte and reads a single reply byte whose value is discarded.
            Connection.SendData(() =>
            {
                Connection.Stream.WriteByte(id);
                Connection.Stream.ReadByte();
            }, 5);
            // Blocks the calling thread for 200 ms after the exchange.
            Thread.Sleep(200);
        }

        public virtual void PobierzWybranyZestaw()
        {
            Connection.SendData(() =>
            {
                // The reply record is deserialized from the stream and passed to
                // ZestawDeserialize.
                SerializableStruct recvWybranyZestaw = BinarySerializer.Deserialize(Connection.Stream);
                ZestawDeserialize(recvWybranyZestaw);
            }, 59);
        }
    }
}
