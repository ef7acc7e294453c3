using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using LanvaVo.Annotations;
using LanvaVo.Common.Results;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;

namespace LanvaVo.Services
{
  /// <summary>
  /// Communication with device and device container.
  /// </summary>
  public class DeviceConnection : INotifyPropertyChanged
    {
    /// <summary>
    /// Set to true, if connection to device is being established right now.
    /// </summary>
        public bool Connecting;

    /// <summary>
    /// Set to true if there is application connected to data port, false if debug port.
    /// </summary>
        private bool _isDevice;

    /// <summary>
    /// Serial port for communication.
    /// </summary>
        private SerialPort _usart;

    /// <summary>
    /// True if there is connection with device.
    /// </summary>
        private bool _connected;
    /// <summary>
    /// Current device container. Empty container for unknown device means have no connection.
    /// </summary>
        private LanvaVo.Device.DeviceBase _device;
        private string _lastConnectionInfo;

    /// <summary>
    /// Set to true if there is application connected to data port, false if debug port.
    /// </summary>
    public bool IsDevice
        {
            get
            {
                return _isDevice;
            }
            set
            {
                if (_isDevice == value) return;
                _isDevice = value;
                NotifyPropertyChanged(nameof(IsDevice));
            }
        }

    /// <summary>
    /// Serial port for communication.
    /// </summary>
    public SerialPort Usart
        {
            get
            {
                return _usart;
            }
            set
            {
                if (Equals(_usart, value)) return;
                _usart = value;
                // Stream is derived from Usart, so it is announced as well.
                NotifyPropertyChanged(nameof(Stream));
                NotifyPropertyChanged(nameof(Usart));
            }
        }

    /// <summary>
    /// Id of device which we talk to.
    /// </summary>
        private byte _procId = 11;

    /// <summary>
    /// Id of device which we talk to.
    /// </summary>
        public byte ProcID
        {
            get
            {
                return _procId;
            }
            set
            {
                if (_procId == value) return;
                _procId = value;
                NotifyPropertyChanged(nameof(ProcID));
            }
        }

    /// <summary>
    /// Stream of connection.
    /// </summary>
    public System.IO.Stream Stream
        {
            // Throws if the port is not open.
            get { return Usart.BaseStream; }
        }

    /// <summary>
    /// True if there is connection with device.
    /// </summary>
    public bool Connected
        {
            get
            {
                return _connected;
            }
            set
            {
                _connected = value;
                NotifyPropertyChanged(nameof(Connected));
            }
        }

    /// <summary>
    /// Brand of connected device.
    /// </summary>
    public DeviceBrand DeviceBrand
        {
            get
            {
                return this._deviceBrand;
            }
            private set
            {
                if (_deviceBrand == value) return;
                _deviceBrand = value;
                NotifyPropertyChanged(nameof(DeviceBrand));
            }
        }
        private DeviceBrand _deviceBrand = DeviceBrand.UNKNOWN;

        /// <summary>
        /// Current device container. Empty container for unknown device means have no connection.
        /// </summary>
        public Device.DeviceBase Device
        {
            get
            {
                return _device;
            }
            set
            {
                if (Equals(_device, value)) return;
                _device = value;
                NotifyPropertyChanged(nameof(Device));
            }
        }

    /// <summary>
    /// Inform about an error during data sending.
    /// </summary>
    public event Action<string> OnSendError;

        /// <summary>
        /// Last try of connecting to device end with error.
        /// </summary>
        public string LastConnectionInfo
        {
            get
            {
                return _lastConnectionInfo;
            }
            set
            {
                if (string.Equals(_lastConnectionInfo, value, StringComparison.Ordinal)) return;
                _lastConnectionInfo = value;
                NotifyPropertyChanged(nameof(LastConnectionInfo));
            }
        }

    /// <summary>
    /// Used during device autodetection to check how device behave with test connection.
    /// </summary>
        private bool _internalTestConnection;

    /// <summary>
    /// Used during device autodetection to check how device behave with test connection.
    /// </summary>
    public bool InternalTestConnection
    {
      get
      {
        return _internalTestConnection;
      }
      internal set
      {
        if (_internalTestConnection == value)
        {
          return;
        }
        _internalTestConnection = value;
        NotifyPropertyChanged(nameof(InternalTestConnection));
      }
    }

    /// <summary>
    /// Constructor. Sets timeouts and create serial port.
    /// </summary>
        public DeviceConnection()
        {
            // Twenty-second defaults; discovery temporarily lowers them to 500 ms.
            Usart = new SerialPort();
            Usart.WriteTimeout = 20000;
            Usart.ReadTimeout = 20000;
        }

    /// <summary>
    /// Open serial port and detect device on it.
    /// </summary>
    /// <param name="comPort">Port name to connect to.</param>
    /// <returns>Result of operation.</returns>
        public IResult Connect(string comPort)
        {
            if (String.IsNullOrEmpty(comPort))
            {
                return ResultFactory.Error(new StringMessage(LanvaVo.Resources.Lang.InvalidComPort));
            }

            IsDevice = true;

      // Locks the port object, which SendDataIfIdle also uses as its busy test.
      lock (Usart)
      {
        if (Usart.IsOpen == false ||
            Connected == false)
        {
          // Closes the port and probes again even if it was open but not marked connected.
          DiscoverDevice(comPort);
                    if (DeviceBrand != DeviceBrand.UNKNOWN)
                    {
                        try
                        {
                            Usart.Open();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            return ResultFactory.Error(new StringMessage(LanvaVo.Resources.Lang.UnexpectedError));
                        }
                    }

                    // Returns Ok even when no device was found; callers must check Connected.
                    Connected = (Usart.IsOpen &&
                                DeviceBrand != DeviceBrand.UNKNOWN);
                    return ResultFactory.Ok();

        }
        return ResultFactory.Error(new StringMessage(LanvaVo.Resources.Lang.InvalidComPort));
            }
        }

    /// <summary>
    /// Try to detect device type.
    /// </summary>
    /// <param name="portName">Port to search device.</param>
    public void DiscoverDevice(string portName)
        {
      // Order matters: probes run top to bottom and stop at the first match. Each failed read
      // costs up to 500 ms.
      List<ConnectionVariant> probeConnection = new List<ConnectionVariant>()
                                              {
                                                new ConnectionVariant() {ProtocolType = ProtocolType.Eth, BoundRate = 115200},
                                                new ConnectionVariant() {ProtocolType = ProtocolType.Rpbf, BoundRate = 230400},
                                                new ConnectionVariant() {ProtocolType = ProtocolType.Atbs, BoundRate = 230400, SpeedType = SpeedType.Fast},
                                                new ConnectionVariant() {ProtocolType = ProtocolType.Atbs, BoundRate = 38400, SpeedType = SpeedType.Fast},
                                                new ConnectionVariant() {ProtocolType = ProtocolType.Atbs, BoundRate = 9600, SpeedType = SpeedType.Slow},
                                                new ConnectionVariant() {ProtocolType = ProtocolType.Atbs, BoundRate = 4800, SpeedType = SpeedType.Slow},
                                                new ConnectionVariant() {ProtocolType = ProtocolType.Unknown, BoundRate = 0}
                                              };

            Usart.Close();
            Usart.PortName = portName;
      // Short timeouts make a silent port fail fast. This throws if timeouts are already saved
      // elsewhere.
      this.Usart.ModifyTimeouts(500);

      foreach (ConnectionVariant connVariant in probeConnection)
      {
        if (connVariant.ProtocolType == ProtocolType.Unknown)
        {
          DeviceBrand = DeviceBrand.UNKNOWN;
          break;
        }

        try
        {
          Usart.BaudRate = connVariant.BoundRate;
          Usart.Open();
          Usart.DiscardInBuffer();

          if (connVariant.ProtocolType == ProtocolType.Rpbf)
          {
            // Expects three echoes of 1, then a reply of at least 10 to the 2 command.
            for (int q = 0; q < 3; q++)
            {
              Usart.WriteByte(1);
              if (Usart.ReadByte() != 1)
              {
                throw new TimeoutException();
              }
            }
            Usart.WriteByte(2);
            if (Usart.ReadByte() < 10)
            {
              throw new TimeoutException();
            }
            DeviceBrand = DeviceBrand.BASCOM;
            break;
          }

          if (connVariant.ProtocolType == ProtocolType.Atbs)
          {
            // Expects 1 to command 11, then 1 to command 1, a brand byte, and a trailing 1. If the
            // trailing byte differs, probing goes on but the brand read here stays set.
            Usart.WriteByte(11);
            if (Usart.ReadByte() == 1)
            {
              Usart.WriteByte(1);
              if (Usart.ReadByte() == 1)
              {
                DeviceBrand = (DeviceBrand)Usart.ReadByte();
                if (Usart.ReadByte() == 1)
                {
                  // The slowest rate asks the device to switch to fast. The finally block closes
                  // the port afterward.
                  if (connVariant.BoundRate == 4800)
                  {
                    ChangeSpeed(SpeedType.Fast);
                  }
                  break;
                }
              }
            }
          }

          if (connVariant.ProtocolType == ProtocolType.ZModem && ZModemPing())
          {
            DeviceBrand = DeviceBrand.ZMODEM;
          }

          if (connVariant.ProtocolType == ProtocolType.Eth && new EthProtocol(Usart).Ping())
          {
            DeviceBrand = DeviceBrand.ZEXNv4;
            break;
          }
        }
        catch (Exception ex)
        {
          // Any failure, including timeouts, moves on to the next variant.
          Console.WriteLine(ex);
          continue;
        }
        finally
        {
          Usart.Close();
        }
            }

      this.Usart.RestoreTimeouts();
      // Brands the current branding does not accept become -1.
      DeviceBrand = Properties.Branding.Current.IsKnownDevice(DeviceBrand) ? DeviceBrand : DeviceBrand.UNKNOWN;
        }

    /// <summary>
    /// Unused.
    /// </summary>
    /// <returns>False.</returns>
        private bool ZModemPing()
        {
            return false;
        }

    /// <summary>
    /// Change serial port communication speed.
    /// </summary>
    /// <param name="speedType">New speed type.</param>
    /// <returns>Baud rate in use after the change.</returns>
        public int ChangeSpeed(SpeedType speedType)
        {
            // If the exchange fails, v keeps the current rate and the port is not reopened.
            int v = Usart.BaudRate;
            lock (Usart)
            {
        try
        {
          Usart.WriteByte(12);
          if (Usart.ReadByte() == 1)
          {
            Usart.WriteByte((byte)speedType);
            // The device replies with the new baud rate as a 32-bit value.
            v = Usart.BaseStream.ReadUint32();
          }
                }
        catch
        {
        }
            }
            if (Usart.BaudRate != v)
            {
                Usart.Close();
                Usart.BaudRate = v;
                Usart.Open();
                // Gives the device time to settle at the new rate.
                System.Threading.Thread.Sleep(250);
            }
            return v;
        }

    /// <summary>
    /// Close serial port.
    /// </summary>
    public void Disconnect()
        {
            if (Usart.IsOpen)
            {
                Usart.Close();
            }
            Connected = false;
        }

    /// <summary>
    /// Send function id to device and run data exchange when device accepts it.
    /// </summary>
    /// <param name="func">Data exchange run after device accepted the function id.</param>
    /// <param name="funcID">Function id sent to device.</param>
    /// <returns>True if device accepted the function.</returns>
    public bool SendData(Action func, byte funcID)
        {
            // Reconnects each call, which reprobes the port when it is closed.
            this.Connect(Usart.PortName);
            if (!this.Connected)
            {
                return false;
            }

      lock (Usart)
      {
        try
        {
          Usart.DiscardInBuffer();
          // Handshake: the processor id must be acked with 1, then the function id acked with 1,
          // before func runs.
          Usart.WriteByte(ProcID);
          if (Usart.ReadByte() == 1)
          {
            Usart.WriteByte(funcID);
            if (Usart.ReadByte() == 1)
            {
              func.Invoke();
              // Reads one trailing byte after func, whatever its value.
              Usart.ReadByte();
              System.Threading.Thread.Sleep(200);
              return true;
            }
          }
        }
        catch (Exception ex)
        {
          OnSendError?.Invoke(ex.Message);
        }
      }

      System.Threading.Thread.Sleep(200);
      return false;
    }

        /// <summary>
        /// Try to send data to device. If port is busy, do not send and return false.
        /// </summary>
        /// <param name="func">Data exchange run after device accepted the function id.</param>
        /// <param name="funcID">Function id sent to device.</param>
        /// <returns>True if data was sent.</returns>
        public bool SendDataIfIdle(Action func, byte funcID)
        {
            bool result = false;
            // Zero wait, so a busy port returns false at once. The lock is re-entrant, so the
            // nested SendData lock succeeds.
            if (Monitor.TryEnter(Usart, 0))
            {
                try
                {
                    result = SendData(func, funcID);
                }
                finally
                {
                    Monitor.Exit(Usart);
                }
            }
            return result;
        }

        public Task<bool> SendDataAsync(Action func, byte funcID)
        {
            return Task.Run(() =>
                            {
                                return this.SendData(func, funcID);
                            });
        }

    /// <summary>
    /// Notify UI about property change.
    /// </summary>
    /// <param name="propName">Name of changed property.</param>
        public void NotifyPropertyChanged(string propName)
        {
            this.OnPropertyChanged(propName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    /// <summary>
    /// Try to detect device type.
    /// </summary>
    /// <returns>Brand reported by device.</returns>
    public DeviceBrand GetDeviceType()
        {
            DeviceBrand deviceType = DeviceBrand.UNKNOWN;

      // Throws if timeouts are already saved. The timeouts are restored even if SendData throws.
      this.Usart.ModifyTimeouts(1000);
      try
      {
        this.SendData(() =>
                      {
                          int dt = Usart.ReadByte();
                          deviceType = (DeviceBrand)dt;
                      }, 1);
      }
      finally
      {
        this.Usart.RestoreTimeouts();
      }

      return deviceType;
        }

    /// <summary>
    /// Set new device container.
    /// </summary>
    /// <param name="device">New device container.</param>
        public void SetDevice(Device.DeviceBase device)
        {
            Device = device;
            // Reset first so that a failure below leaves the brand UNKNOWN.
            DeviceBrand = DeviceBrand.UNKNOWN;
            try
            {
                Device.Connection = this;
                DeviceBrand = device.DeviceType.DeviceBrand;
            }
            catch
            {
                // ignored
            }
            NotifyPropertyChanged("Device");
        }
    }
}
