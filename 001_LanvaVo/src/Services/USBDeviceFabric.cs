/*
 * Tracks whether the device's USB serial cable is present and keeps the shared device connection
 * in step with it. On construction and on every USB device-list change it looks up the device's
 * COM port. If the cable disappears while connected it disconnects and remembers to reconnect, and
 * when the cable returns it connects again on the port found then. DeviceCableConnected raises
 * PropertyChanged only when its value changes.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Threading.Tasks;

using Microsoft.Practices.ServiceLocation;

namespace LanvaVo.Services
{
    public class USBDeviceFabric : INotifyPropertyChanged
    {
        System.Timers.Timer TimLockup;
        bool InvokedGetDevices;

        public USBDeviceFabric()
        {
            // Runs synchronously before the USB event is hooked, so the first cable state is known
            // at once; the service locator must already supply UsbWatcher and DeviceConnection.
            CheckConnected();
            ServiceLocator.Current.GetInstance<UsbWatcher>().UsbDeviceListChanged += UsbDeviceListChanged;
        }

        private async void UsbDeviceListChanged(object sender, EventArrivedEventArgs e)
        {
            // The check runs on a thread-pool thread, so PropertyChanged for DeviceCableConnected
            // can be raised off the UI thread.
            await Task.Run(CheckConnected);
        }

        private void CheckConnected()
        {
            string portName = USBDevices.GetDeviceComPortName();

            DeviceCableConnected = portName != null;

            DeviceConnection UHENConnection = ServiceLocator.Current.GetInstance<DeviceConnection>();
            if (!DeviceCableConnected && UHENConnection.Connected)
            {
                // The flag is set only when the cable drops during a live connection; e.g.
                // connected on COM3 and cable pulled: Disconnect runs and the flag is true, then
                // replugged as COM5: Connect("COM5") runs and the flag clears.
                _reconnect = UHENConnection.Connected;
                UHENConnection.Disconnect();
            }

            if (DeviceCableConnected && _reconnect)
            {
                _reconnect = false;
                UHENConnection.Connect(portName);
            }
        }

        private bool _deviceCableConnected;
        private bool _reconnect;
        public bool DeviceCableConnected
        {
            get
            {
                return _deviceCableConnected;
            }
            set
            {
                if (_deviceCableConnected != value)
                {
                    _deviceCableConnected = value;
                    NotifyPropertyChanged("DeviceCableConnected");
                }
            }
        }

        public string DeviceConnectedCOMPort
        {
            get
            {
                // The port is queried on every read rather than cached, and this property raises
                // no change notification of its own.
                return USBDevices.GetDeviceComPortName();
            }
        }

        public virtual void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
