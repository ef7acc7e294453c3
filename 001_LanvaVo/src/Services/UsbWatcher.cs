/*
 * Subscribes to Windows device change events through WMI and forwards them to handlers of
 * UsbDeviceListChanged; the watcher starts as soon as an instance is made.
 */
using System.Management;

namespace LanvaVo.Services
{
    internal class UsbWatcher
    {
        private readonly ManagementEventWatcher _usbWatcher = new ManagementEventWatcher();

        public UsbWatcher()
        {
            StartUsbWatcher();
        }

        private void StartUsbWatcher()
        {
            // EventType 2 is a device arrival and 3 is a removal.
            _usbWatcher.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 OR EventType = 3");
            _usbWatcher.Start();
        }

        /// <summary>
        /// watching for added or removed USB devices
        /// </summary>
        public event EventArrivedEventHandler UsbDeviceListChanged
        {
            add
            {
                // Removing before adding keeps one handler from being attached twice.
                _usbWatcher.EventArrived -= value;
                _usbWatcher.EventArrived += value;
            }
            remove { _usbWatcher.EventArrived -= value; }
        }

            
    }
}
