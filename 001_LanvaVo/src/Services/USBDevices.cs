using System.Management;
using System.Text.RegularExpressions;

namespace LanvaVo.Services
{
    /// <summary>
    /// Finds the serial port of the welder cable among the USB devices Windows lists.
    /// </summary>
    public static class USBDevices
    {
        /// <summary>
        /// The COM port name (e.g. "COM3") of the first serial port on a USB bus, or null when no
        /// cable is plugged in or the device list cannot be read.
        /// </summary>
        public static string GetDeviceComPortName()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Name, PNPDeviceID FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                {
                    foreach (ManagementBaseObject device in searcher.Get())
                    {
                        string id = $"{device["PNPDeviceID"]}";
                        if (!id.StartsWith("USB") && !id.StartsWith("FTDIBUS"))
                            continue;

                        var match = Regex.Match($"{device["Name"]}", @"\((COM\d+)\)");
                        if (match.Success)
                            return match.Groups[1].Value;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
