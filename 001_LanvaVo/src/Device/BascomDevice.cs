/*
 * Drives a serial-connected welder through a byte-command protocol. Each exchange writes a command
 * byte and reads a one-byte reply, and only when that reply is 1 does it read CR LF-terminated
 * text lines and write 1 back. A timer tick calls KeepConnectionAlive, which picks one poll from
 * the current mode: calibration readings, actuator pressure, or temperatures on one tick in five.
 * If that poll reports false it falls back to a ping, and if the ping also fails it disconnects
 * and clears both modes. The polls and the device-data read hold a lock on the Connection object,
 * so they do not interleave with other code locking it. The constructor wires the Actions table,
 * seeds default parameter objects and error texts, and hands over a model-based weld parser
 * choice.
 */
using LanvaVo.Device.Parameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Threading;
using System.Xml.Serialization;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;

namespace LanvaVo.Device
{
    [XmlRoot("Device")]
    public partial class BascomDevice :
        DeviceBase,
        IXmlSerializable
    {
        /// <summary>
        /// Runs on each timer tick once the constructor has subscribed it, and does nothing until
        /// the device is initialized and connected. A successful measurement poll counts as proof
        /// of life. A ping is tried only when the poll returns false, and only when both fail is
        /// the port closed and calibration and actuator sliding switched off.
        /// </summary>
        protected void KeepConnectionAlive()
        {
            if (!Initialized || Connection?.Connected == false)
            {
                return;
            }

            if (!GetCurrentMeasurements() &&
                !PingDevice())
            {
                Connection.Disconnect();
                if (CalibrationMode != null)
                {
                    CalibrationMode.Activated = false;
                }

                if (HydraulicActuator != null)
                {
                    HydraulicActuator.Sliding = false;
                }
            }

            // Cycles 0,1,2,3,4,0. It is advanced after the poll, so the first tick reads
            // temperatures and the next four fall through to a ping in normal mode.
            _pingCount = (_pingCount + 1) % 5;
        }

        /// <summary>
        /// Locking wrapper for PingDeviceNoLock, for callers that do not already hold the
        /// Connection lock.
        /// </summary>
        private bool PingDevice()
        {
            lock (Connection)
            {
                return PingDeviceNoLock();
            }
        }

        /// <summary>
        /// Reconnects to the last used port name if needed, then sends 1 and treats an echoed 1 as
        /// a live device. Any exception, including a failed connect, is swallowed and reported as
        /// false.
        /// </summary>
        private bool PingDeviceNoLock()
        {
            var pinged = false;

            try
            {
                if (!Connection.Connected)
                {
                    Connection.Connect(Connection.Usart.PortName);
                }

                // Drops stale bytes from an earlier exchange so the byte read next is the reply to
                // this ping.
                Connection.Usart.DiscardInBuffer();
                WriteByte(1);
                pinged = ReadByte() == 1;
                Thread.Sleep(_shortWait);
            }
            catch { }

            return pinged;
        }

        /// <summary>
        /// Returns true only when a poll ran without an exception reaching the catch below, and
        /// false makes KeepConnectionAlive ping. Calibration mode takes precedence over actuator
        /// sliding.
        /// </summary>
        public bool GetCurrentMeasurements()
        {
            try
            {
                if (!Connection.Connected)
                {
                    return false;
                }

                if (CalibrationMode?.Activated == true)
                {
                    // While corrections are still queued, no calibration reading is taken and
                    // false is returned, so the tick pings instead.
                    if (CorrectionsQueue == 0)
                    {
                        PobierzDaneKalibracji();
                        return true;
                    }
                }
                else if (HydraulicActuator?.Sliding == true)
                {
                    // PobierzCisnienie has no catch of its own, so its exceptions end in the
                    // catch-all here as false and trigger a ping.
                    PobierzCisnienie();
                    return true;
                }
                else
                {
                    // Outside both modes, temperatures are read only when _pingCount is 0, and the
                    // other ticks return false.
                    if (_pingCount == 0)
                    {
                        PobierzTemperatury();
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Sends 168 and, if the device answers 1, reads one pressure line and writes 1 back. A
        /// comma becomes a point before invariant parsing, so "12,5" gives 12.5. An unparsable line
        /// leaves the previous Pressure but still answers and notifies.
        /// </summary>
        private void PobierzCisnienie()
        {
            lock (Connection)
            {
                WriteByte(168);
                if (ReadByte() == 1)
                {
                    if (double.TryParse(ReadLine().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var pressureValue))
                    {
                        HydraulicActuator.Pressure = pressureValue;
                    }

                    WriteByte(1);
                    NotifyPropertyChanged("HydraulicActuator");
                }

                // Sleeps the long wait while holding the lock, so other exchanges wait that long
                // even when the device did not answer 1.
                Thread.Sleep(_longWait);
            }
        }

        private void PobierzDaneKalibracji()
        {
            // Only format and overflow errors are handled here, and any other exception propagates
            // to GetCurrentMeasurements, which turns it into false.
            try
            {
                lock (Connection)
                {
                    // Rechecked under the lock because calibration may have been switched off
                    // while this call waited for it.
                    if (!CalibrationMode.Activated)
                    {
                        return;
                    }

                    WriteByte(148);
                    if (ReadByte() == 1)
                    {
                        // The line layout depends on _zexnDevice: welding voltage then current, or
                        // a single hotplate temperature. The input voltage line comes last in both
                        // cases.
                        if (_zexnDevice)
                        {
                            // A malformed line throws FormatException, which is swallowed below,
                            // and the remaining lines, the closing 1 and the notifications are
                            // then skipped.
                            WeldingPower.Voltage = Double.Parse(ReadLine().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture);
                            WeldingPower.Current = Double.Parse(ReadLine().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            Hotplate.Temperature = Double.Parse(ReadLine().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture);
                        }

                        InputPower.Voltage = Double.Parse(ReadLine().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture);
                        WriteByte(1);

                        // All three groups are notified even though only some were updated for a
                        // given device.
                        NotifyPropertyChanged(nameof(InputPower));
                        NotifyPropertyChanged(nameof(WeldingPower));
                        NotifyPropertyChanged(nameof(Hotplate));
                    }

                    Thread.Sleep(_longWait);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException) { }
        }

        /// <summary>
        /// Sends 125 and, on reply 1, reads three integer lines in the order outside, transformer,
        /// inside, then writes 1 back. A bad line throws into the catch-all, leaving that value and
        /// the later ones unchanged.
        /// </summary>
        public void PobierzTemperatury()
        {
            try
            {
                lock (Connection)
                {
                    WriteByte(125);
                    if (ReadByte() == 1)
                    {
                        Temperatures.Outside = Int32.Parse(ReadLine());
                        Temperatures.Transformer = Int32.Parse(ReadLine());
                        Temperatures.Inside = Int32.Parse(ReadLine());
                        WriteByte(1);
                    }

                    // Notified whether or not the device answered 1.
                    NotifyPropertyChanged(nameof(Temperatures));
                    Thread.Sleep(_longWait);

                    // GetCurrentMeasurements returns true after a temperature read, so
                    // KeepConnectionAlive does not ping on that tick, and this is the only ping
                    // then. The NoLock variant is used because the lock is already held, and its
                    // result is ignored.
                    PingDeviceNoLock();
                }
            }
            catch { }
        }

        /// <summary>
        /// Tick counter in the range 0 to 4, advanced only by KeepConnectionAlive.
        /// </summary>
        private int _pingCount = 0;

        /// <summary>
        /// Replaces Polish diacritics with plain letters before text is sent, so "żółw" becomes
        /// "zolw". Any other character passes through unchanged.
        /// </summary>
        private string ConvertAsci(string value)
        {
            return ((string)value.Clone()).Replace('ł', 'l').Replace('ó', 'o').Replace('ń', 'n').Replace('ą', 'a').Replace('ż', 'z').Replace('ź', 'z').Replace('ć', 'c').Replace('ę', 'e').Replace('ś', 's').Replace('Ł', 'L').Replace('Ó', 'O').Replace('Ń', 'N').Replace('Ą', 'A').Replace('Ż', 'Z').Replace('Ź', 'Z').Replace('Ć', 'C').Replace('Ę', 'E').Replace('Ś', 'S');
        }

        /// <summary>
        /// Pauses in milliseconds: the long one after measurement polls, the short one after pings
        /// and the device-data read.
        /// </summary>
        private int _longWait = 1000;
        private int _shortWait = 300;

        /// <summary>
        /// Leaves everything unset: no Actions table, parser hook or timer subscription. Only the
        /// other constructor prepares a working device.
        /// </summary>
        public BascomDevice()
        {
        }

        public BascomDevice(IDateTimeParser dateTimeParser)
        {
            this.dateTimeParser = dateTimeParser;
            // Hands this device's model-based parser choice to WeldsParser.
            WeldsParser.SelectParser = SelectParser;

            // Maps each DeviceAction to its handler. SaveWelds reads WeldsFile.FileName when
            // invoked, not when the table is built.
            Actions = new Dictionary<DeviceAction, Action>()
            {
                { DeviceAction.Initialize, Initialize },
                { DeviceAction.ReadBasicParameters, PobierzUstawieniaPodstawowe },
                { DeviceAction.WriteBasicParameters, WyslijUstawieniaPodstawowe },
                { DeviceAction.WriteAdvancedParameters, WyslijUstawieniaZaawansowane },
                { DeviceAction.FormatMemory, WyslijZerujLicznik },
                { DeviceAction.IncreaseDisplayBrightness, IncreaseDisplayBrightness },
                { DeviceAction.DecreaseDisplayBrightness, DecreaseDisplayBrightness },
                { DeviceAction.IncreaseInputVoltageCorrection, IncreaseInputVoltageCorrection },
                { DeviceAction.DecreaseInputVoltageCorrection, DecreaseInputVoltageCorrection },
                { DeviceAction.IncreaseHotPlateTemperatureCorrection, IncreaseHotPlateTemperatureCorrection },
                { DeviceAction.DecreaseHotPlateTemperatureCorrection, DecreaseHotPlateTemperatureCorrection },
                { DeviceAction.CalibrationStart, StartCalibration },
                { DeviceAction.CalibrationStop, StopCalibration },
                { DeviceAction.ActuatorSlideForth, ActuatorSlideForth },
                { DeviceAction.ActuatorSlideBack, ActuatorSlideBack },
                { DeviceAction.ActuatorSlideStop, ActuatorSlideStop },
                { DeviceAction.ActuatorTestStart, ActuatorTestStart },
                { DeviceAction.DecreaseWeldingVoltageCorrection, DecreaseWeldingVoltageCorrection },
                { DeviceAction.IncreaseWeldingVoltageCorrection, IncreaseWeldingVoltageCorrection },
                { DeviceAction.DecreaseWeldingCurrentCorrection, DecreaseWeldingCurrentCorrection },
                { DeviceAction.IncreaseWeldingCurrentCorrection, IncreaseWeldingCurrentCorrection },
                { DeviceAction.DownloadWelds, PobierzZgrzewy },
                { DeviceAction.SaveWelds, () => SaveToFile(WeldsFile.FileName) }
            };

            ConstructionSiteList = new LimitedConstructionSiteList { MaxCount = 5 };
            CalibrationDates = New.Calibration();
            CalibrationMode = new DeviceCalibrationMode();
            CalibrationMode.Activated = false;
            DeviceType.DeviceBrand = DeviceBrand.BASCOM;
            DeviceType.DeviceModel = DeviceModel.NONE;
            DeviceType.DeviceModelList = new Dictionary<DeviceModel, string>();
            Display = New.Display();
            ErrorDescription = new Dictionary<int, string>();
            // Device error codes map to message texts. Code 5 uses the T10 text and code 6 the T5
            // text, and codes 7 and 8 both map to MARK_OK.
            ErrorDescription.Add(1, Resources.Lang.MARK_BREAK_T1);
            ErrorDescription.Add(2, Resources.Lang.MARK_BREAK_T2);
            ErrorDescription.Add(3, Resources.Lang.MARK_BREAK_T3);
            ErrorDescription.Add(4, Resources.Lang.MARK_BREAK_T4);
            ErrorDescription.Add(5, Resources.Lang.MARK_BREAK_T10);
            ErrorDescription.Add(6, Resources.Lang.MARK_BREAK_T5);
            ErrorDescription.Add(7, Resources.Lang.MARK_OK);
            ErrorDescription.Add(8, Resources.Lang.MARK_OK);
            InputPower = New.InputPower();
            InputPower.Voltage = 0;
            InputPower.VoltageCorrectionQueue = 0;
            Protection = New.Protection();
            Protection.CanConfigure = false;
            Protection.PinCodeOption = true;
            Protection.PinCodeOnOff = false;
            Protection.PinCode = string.Empty;
            RecordWelding = new RecordWelding
            {
                CanConfigure = new List<string>(),
                Enabled = true,
                Capacity = 4000,
                UsedSpace = -1,
                WeatherCondition = false,
                AreaProtection = false,
                Traceability = false,
                Location = false
            };
            SoftwareVersion = new Version();
            SerialNumber = new WelderSerialNumber(new List<string> { "{NF:4}/{RP:4}" });
            // These two steps move ManufactureDate to day 1 and then month 1 of the same year. On
            // day 17, AddDays(1 - 17) subtracts 16 days.
            SerialNumber.ManufactureDate = SerialNumber.ManufactureDate.AddDays(1 - SerialNumber.ManufactureDate.Day);
            SerialNumber.ManufactureDate = SerialNumber.ManufactureDate.AddMonths(1 - SerialNumber.ManufactureDate.Month);
            Temperatures = New.Temperatures();
            Temperatures.OutsideCorrection = Temperatures.OutsideCorrectionQueue = 0;
            Temperatures.TransformerCorrection = Temperatures.TransformerCorrectionQueue = 0;
            WelderOperatorList = new LimitedWelderOperatorList { MaxCount = 5 };
            WelderOwner = new Wlasciciel();
            WeldsFile = New.WeldsFile();
            WeldsFile.FileExt = ".uhx";

            // Hooks the keep-alive poll to the base class timer.
            OnTimerTickActions += KeepConnectionAlive;
        }


        /// <summary>
        /// Total of pending correction steps, with absent parameter objects counting as 0. A
        /// hotplate queue of 2 plus an input voltage queue of 1 gives 3, and calibration readings
        /// wait until the total is back to 0.
        /// </summary>
        private int CorrectionsQueue => (Hotplate?.TemperatureCorrectionQueue ?? 0) +
            (InputPower?.VoltageCorrectionQueue ?? 0) +
            (WeldingPower?.VoltageCorrectionQueue ?? 0) +
            (WeldingPower?.CurrentCorrectionQueue ?? 0);

        public void WriteByte(byte val)
        {
            Connection.Usart.WriteByte(val);
        }

        public int ReadByte()
        {
            return Connection.Usart.ReadByte();
        }

        /// <summary>
        /// Outgoing text ends with CR and has Polish diacritics replaced first.
        /// </summary>
        public void WriteLine(string line)
        {
            Connection.Usart.NewLine = "\r";
            Connection.Usart.WriteLine(ConvertAsci(line));
        }

        public string ReadLine()
        {
            // Incoming lines end with CR LF. NewLine is set on every call because the same port
            // property serves both directions.
            Connection.Usart.NewLine = "\r\n";
            return Connection.Usart.ReadLine();
        }

        /// <summary>
        /// Reads the basic settings in a fixed sequence, starting with a ping whose result is
        /// ignored. PobierzAK is skipped when _zexnDevice is set.
        /// </summary>
        public virtual void PobierzUstawieniaPodstawowe()
        {
            PingDevice();
            PobierzDaneUrzadzenia();
            PobierzWlasciciel();
            PobierzBudowyOperatorzy();
            PobierzDateKalibracji();
            if (!_zexnDevice)
            {
                PobierzAK();
            }
        }

        /// <summary>
        /// Command 3 is not followed by a one-byte reply check. Four lines follow in the order
        /// model, serial number, manufacture year, version.
        /// </summary>
        public void PobierzDaneUrzadzenia()
        {
            lock (Connection)
            {
                WriteByte(3);
                SetWelderModel(ReadLine());
                // An unparsable serial or year line yields 0, and the year is then raised to at
                // least 1991, so 0 becomes 1991.
                int.TryParse(ReadLine(), out int serialNumber);
                SerialNumber.Number = serialNumber;
                int.TryParse(ReadLine(), out int manufactureYear);
                SerialNumber.ManufactureYear = Math.Max(manufactureYear, 1991);
                // Version.Parse throws on a malformed line, and nothing in this method catches it.
                SetVersion(Version.Parse(ReadLine()));
                Thread.Sleep(_shortWait);
            }
        }

        /// <summary>
        /// Picks a weld parser from the model name prefix and the input type. Models starting with
        /// BASCOM_ZE get the Zexn parser for strings and UhxWeld, and BASCOM_UH or BASCOM_ZH models
        /// get the Uhen parser for strings, UhxWeld and UhnxWeld. Any other combination returns
        /// null.
        /// </summary>
        private Func<object, object, object> SelectParser(Type inputType, DeviceBrand deviceBrand, DeviceModel deviceModel, Version version, IDateTimeParser dateTimeParser)
        {
            if (deviceModel.ToString().StartsWith("BASCOM_ZE"))
            {
                if (inputType == typeof(string))
                {
                    return (input, result) => ZexnBascomWeldParser.Parse((string)input, ref result);
                }

                if (inputType == typeof(UhxWeld))
                {
                    return (input, result) => ZexnBascomWeldParser.Parse((UhxWeld)input, dateTimeParser, ref result);
                }
            }

            if (deviceModel.ToString().StartsWith("BASCOM_UH") ||
                deviceModel.ToString().StartsWith("BASCOM_ZH"))
            {
                if (inputType == typeof(string))
                {
                    return (input, result) => UhenBascomWeldParser.Parse((string)input, ref result);
                }

                if (inputType == typeof(UhxWeld))
                {
                    return (input, result) => UhenBascomWeldParser.Parse((UhxWeld)input, dateTimeParser, ref result);
                }

                if (inputType == typeof(UhnxWeld))
                {
                    return (input, result) => UhenBascomWeldParser.Parse((UhnxWeld)input, dateTimeParser, ref result);
                }
            }

            return null;
        }

        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool CalibrationDateIncluded { get { return _calibrationDateIncluded; } private set { if (_calibrationDateIncluded == value) return; _calibrationDateIncluded = value; this.NotifyPropertyChanged("CalibrationDateIncluded"); } }

        /// <summary>
        /// Selects the calibration line layout and whether PobierzAK runs.
        /// </summary>
        private bool _zexnDevice;

        private bool _stopCalibrationPending;

        private System.Collections.ObjectModel.ObservableCollection<object> _weldList;

        private IDateTimeParser dateTimeParser;

        private bool _calibrationDateIncluded;
    }
}
