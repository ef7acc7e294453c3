/*
 * Handles firmware selection, update checking and programmer-tool matching for the programmer
 * page. FirmwareUpdateCheck matches the connected device against FirmwareList by brand, model and
 * version patterns and makes the match the selected firmware. When that entry's program info is
 * not loaded yet, it subscribes OnProgramInfoChanged, which reruns the check once the info
 * arrives. LoadRevisionHistory downloads the selected firmware's release note into
 * RevisionHistoryText. SetTool and CompatibleTool pick a connected tool that fits an SWD or ISP
 * interface, and the click handlers choose a firmware file or export it to an NFV file behind a
 * busy window.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Notification.Wpf;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.MVVM;
using LanvaVo.Services;
using Prism.Modularity;

namespace LanvaVo.View
{
    /// <summary>
    /// Interaction logic for ProgrammerPage.xaml
    /// </summary>
    public partial class ProgrammerPage : UserControl, IModule, INotifyPropertyChanged, IViewPage
    {
        public async void LoadRevisionHistory()
        {
            // Cleared first, so a failed or unsuccessful request leaves the text empty, because
            // the catch below ignores every exception.
            RevisionHistoryText = string.Empty;
            try
            {
                HttpClient client = new HttpClient();
                var response = await client.GetAsync(SelectedFirmware.ReleaseNote).ConfigureAwait(true);
                if (response.IsSuccessStatusCode)
                {
                    RevisionHistoryText = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                }
            }
            catch { }
        }

        private void OnProgramInfoChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AVRSettings.ProgramInfo))
            {
                ((INotifyPropertyChanged)sender).PropertyChanged -= OnProgramInfoChanged;
                // Unsubscribes before rerunning, so the check runs once per load. It runs on the
                // thread pool against the _device field, not the sender.
                Task.Run(() => FirmwareUpdateCheck(_device));
            }
        }
        private void FirmwareUpdateCheck(IDevice device)
        {
            if (device is null) return;

            try
            {
                Version v = new Version(device.SoftwareVersion.Revision == -1 ? $"{device.SoftwareVersion}.0" : $"{device.SoftwareVersion}");
                // Takes the first firmware entry with a rule matching the device brand, the whole
                // model name (the pattern is anchored) and the version. The version pattern is not
                // anchored, so it may match anywhere in the string.
                AVRSettings settings = FirmwareList.FirstOrDefault(ps => ps.ApplicableTo != null && ps.ApplicableTo.Any(at => device.DeviceType.DeviceBrand == at.DeviceBrand && Regex.Match($"{device.DeviceType.DeviceModel}", "^" + at.DeviceModelPattern + "$").Success && Regex.Match($"{v}", at.VersionPattern).Success));
                if (settings != null)
                {
                    SelectedFirmware = settings;
                    // Program info not loaded yet, so the comparison is deferred until ProgramInfo
                    // changes.
                    if (settings.ProgramInfo is null) settings.PropertyChanged += OnProgramInfoChanged;
                    else
                    {
                        Version newVer = new Version(settings.ProgramInfo.Version);
                        if (v.CompareTo(newVer) < 0)
                        {
                            // The notification goes to the "NotificationArea" host and lasts one
                            // day. The welds button is offered only when weld recording is
                            // enabled.
                            _notificationManager.Show(new VersionNotificationContent
                            {
                                Title = string.Format(LanvaVo.Resources.Lang.NewFirmwareAvailable, device.DeviceType.DeviceModel.GetDescription()),
                                Message = string.Format(LanvaVo.Resources.Lang.CurrentNewFirmwareVersions, $"{v}", $"{newVer}"),
                                Type = NotificationType.Information,
                                LeftButtonContent = LanvaVo.Resources.Lang.Programmer,
                                LeftButtonAction = GoToProgrammerPage,
                                RightButtonContent = _device.RecordWelding.Enabled ? LanvaVo.Resources.Lang.SaveWelds : null,
                                RightButtonAction = _device.RecordWelding.Enabled ? GoToWeldsPage : null,
                                CloseOnClick = true
                            }, "NotificationArea", TimeSpan.FromDays(1));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Parse, regex or lookup failures are only written to the console, and no
                // notification appears.
                Console.WriteLine(e.Message);
            }
        }

        private void SetTool(string interfaceString)
        {
            // A tool that already fits the interface is kept. Otherwise it is cleared, and the
            // first matching tool is chosen.
            if (SelectedTool != null && !CompatibleTool(interfaceString)) SelectedTool = null;
            if (SelectedTool is null)
            {
                if (interfaceString.Equals("SWD")) SelectedTool = Tools.FirstOrDefault(t => t.Type == ToolType.SWD);
                if (interfaceString.Equals("ISP")) SelectedTool = Tools.FirstOrDefault(t => t.Type == ToolType.ASP || t.Type == ToolType.Torlenia || t.Type == ToolType.USB);
            }
            // Any interface other than "SWD" or "ISP" also ends here, because no tool is chosen
            // for it.
            if (SelectedTool is null) ShowError($"{interfaceString} programmer tool not connected!");
        }

        private bool CompatibleTool(string interfaceString)
        {
            if (SelectedTool is null) return false;
            if (interfaceString.Equals("SWD")) return SelectedTool.Type == ToolType.SWD;
            if (interfaceString.Equals("ISP")) return (SelectedTool.Type == ToolType.ASP || SelectedTool.Type == ToolType.Torlenia || SelectedTool.Type == ToolType.USB);
            // Unknown interface strings are never compatible.
            return false;
        }

        private void SelectFirmware_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Firmware|*.elf;*.hex;*.bin|ELF|*.elf|HEX|*.hex|BIN|*.bin|All files|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                // Cancelling the dialog leaves the current program path unchanged.
                SelectedFirmware.Firmware.ProgramPath = openFileDialog.FileName;
            }
        }

        private async void ExportFirmware_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Torlenia Firmware|*.NFV";
            // The default file name depends on the firmware brand: ZEXNv4 gets NOWAFV3.NFV, and
            // everything else gets NOWAFV2.NFV.
            sfd.FileName = SelectedFirmware.Firmware.DeviceBrand == DeviceBrand.ZEXNv4 ? "NOWAFV3.NFV" : "NOWAFV2.NFV";
            if (sfd.ShowDialog() == true)
            {
                _busyService.ShowBusyWindow("Saving firmware...");
                try
                {
                    await Task.Run(() =>
                    {
                        FileSourceInfo source = FileSourceInfo.Create(SelectedFirmware.Firmware.ProgramPath);
                        // When the program path does not resolve, the flash is not reloaded, and
                        // whatever it already holds is saved.
                        if (source.IsOK)
                        {
                            SelectedFirmware.Firmware.Flash.LoadFile(source.FullName);
                        }
                        // Creates or overwrites the chosen file before saving into it. Blocking on
                        // SaveAsync is acceptable here because this runs on a pool thread.
                        var fs = System.IO.File.Create(sfd.FileName);
                        SelectedFirmware.Firmware.SaveAsync(fs).Wait();
                        fs.Close();
                    });
                }
                catch (Exception ex)
                {
                    // An exception from the blocking Wait arrives wrapped in an
                    // AggregateException, and its message is what is shown.
                    ShowError(ex.Message);
                }
                finally
                {
                    // If the save throws, the error is shown and the busy window is still hidden.
                    _busyService.HideBusyWindow();
                }
            }
        }
    }
}
