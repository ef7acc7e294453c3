/*
 * Offers the connected device itself as a USB programming tool when the selected firmware fits it,
 * and flashes through the device's own upgrade action. ProgrammerService's tool list is rebuilt
 * whenever SelectedFirmware is set or any connection property changes. Each rebuild keeps non-USB
 * tools and works out the USB entry again. Programming hands the loaded file to the device and
 * reports progress through a callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Practices.ServiceLocation;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.Resources;

namespace LanvaVo.Services
{
    public class UsbProgrammer : ProgrammerTool
    {

        private static AVRSettings _selectedFirmware;
        /// <summary>
        /// Setting it rebuilds the service's tool list immediately, even if the value did not
        /// change.
        /// </summary>
        public static AVRSettings SelectedFirmware
        {
            get { return _selectedFirmware; }
            set
            {
                _selectedFirmware = value;
                UpdateProgrammerServiceTools();
            }
        }

        private static void UpdateProgrammerServiceTools()
        {
            var programmerService = ServiceLocator.Current.GetInstance<ProgrammerService>();
            List<ProgrammerTool> tools = new List<ProgrammerTool>();
            foreach (ProgrammerTool tool in programmerService.Tools)
            {
                if (!(tool is UsbProgrammer)) tools.Add(tool);
            }
            tools.AddRange(GetConnectedTools(programmerService));
            programmerService.Tools = tools;
        }

        /// <summary>
        /// Gives at most one tool, and only when all of these hold: the device is connected and
        /// matches the connection's brand, it supports firmware upgrade, and it fits an entry of
        /// SelectedFirmware.ApplicableTo. A null SelectedFirmware gives an empty list.
        /// </summary>
        public static ICollection<ProgrammerTool> GetConnectedTools(ProgrammerService programmerService)
        {
            OnPublishLog = programmerService.PublishLog;
            List<ProgrammerTool> list = new List<ProgrammerTool>();
            var connection = ServiceLocator.Current.GetInstance<DeviceConnection>();
            // Follows the connection so the USB tool comes and goes with the device.
            connection.PropertyChanged -= OnConnectionPropertiesChanged;
            connection.PropertyChanged += OnConnectionPropertiesChanged;
            if (connection.Connected && connection.DeviceBrand == connection.Device?.DeviceType.DeviceBrand)
            {
                if (connection.Device?.CanExecute(DeviceAction.FirmwareUpgrade) == true)
                {
                    // The model pattern is anchored so it must match the whole model; the version
                    // pattern is not anchored, and it is tested against the version plus ".0", so
                    // "2.1" is checked as "2.1.0".
                    if (SelectedFirmware?.ApplicableTo?.Any(at => connection.Device.DeviceType.DeviceBrand == at.DeviceBrand
                        && Regex.Match($"{connection.Device.DeviceType.DeviceModel}", $"^{at.DeviceModelPattern}$").Success
                        && Regex.Match($"{connection.Device.SoftwareVersion}.0", at.VersionPattern).Success) ==  true)
                    {
                        var tool = new UsbProgrammer
                        {
                            Name = "USB",
                            Title = $"{connection.Device.DeviceType.DeviceBrand}",
                            Type = ToolType.USB
                        };
                        list.Add(tool);
                        PublishLog(ProgrammerMessageType.Log, "Found tool: " + tool.Name + " - " + tool.Title);
                    }
                }
            }
            return list;
        }

        private static void OnConnectionPropertiesChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateProgrammerServiceTools();
        }

        /// <summary>
        /// Only acts when a valid file is selected and flashing is enabled; otherwise it just
        /// clears the status.
        /// </summary>
        public override void Program(AVRSettings set)
        {
            // Program Flash
            PublishLog(ProgrammerMessageType.Status, string.Empty);
            if (set.ProgramInfo?.IsOK == true && set.ProgramFLASH)
            {
                PublishLog(ProgrammerMessageType.Busy, "Program Flash...");
                var connection = ServiceLocator.Current.GetInstance<DeviceConnection>();
                var flashf = new FlashFile();
                flashf.LoadFile(set.ProgramInfo.FullName);
                connection.Device.FlashFile = flashf;
                if (connection.Device is IProgressAction pa)
                {
                    // A value of -1 reports failure; any other value is a percentage, and 100 also
                    // reports success.
                    pa.ProgressAction = (progress =>
                    {
                        if (progress == -1) 
                            PublishLog(ProgrammerMessageType.Error, Lang.UnknownError);
                        else
                        {
                            PublishLog(ProgrammerMessageType.Busy,$"Program Flash...[{progress}%]");
                            if (progress == 100) PublishLog(ProgrammerMessageType.Status, Lang.UploadSuccess ?? "");
                        }
                    });
                }
                // The callback is attached before Execute, so it is in place when the upgrade
                // starts reporting.
                connection.Device.Execute(DeviceAction.FirmwareUpgrade);
            }
        }
    }

}
