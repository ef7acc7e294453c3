/*
 * Builds the programmer's firmware catalogue from the ProgrammerInfo JSON. Each entry under
 * FileInfo becomes an AVRSettings record holding its AVR programming options and the devices it
 * applies to, plus an optional Firmware description from NFVSettings. The finished list replaces
 * FirmwareList in a single assignment at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Prism.Modularity;
using Newtonsoft.Json;
using LanvaVo.MVVM;
using LanvaVo.Services;
using LanvaVo.Device.Parameters;

namespace LanvaVo.View
{
    /// <summary>
    /// Interaction logic for ProgrammerPage.xaml
    /// </summary>
    public partial class ProgrammerPage : UserControl, IModule, IViewPage
    {
        private void LoadSettings()
        {
            List<AVRSettings> settings = new List<AVRSettings>();
            // The JSON is read without a schema, so every member access below is resolved at run
            // time against Newtonsoft tokens.
            dynamic j = JsonConvert.DeserializeObject<object>(RemoteFunctions.Current.LoadJsonFile("ProgrammerInfo", true));
            foreach (var k in j.FileInfo)
            {
                List<CompatibleDevice> lc = new List<CompatibleDevice>();
                // An unknown brand name makes Enum.Parse throw here, and nothing in this method
                // catches it, so the whole load stops.
                foreach (var c in k.Properties.AVRSettings.CompatibleDevice)
                {
                    lc.Add(new CompatibleDevice()
                    {
                        DeviceBrand = (DeviceBrand)Enum.Parse(typeof(DeviceBrand), c.DeviceBrand.ToString()),
                        DeviceModelPattern = c.DeviceModelPattern.ToString(),
                        VersionPattern = c.VersionPattern.ToString()
                    });
                }
                // The new record is kept in f so the NFV block below can attach firmware to the
                // entry just added.
                AVRSettings f;
                // Title uses the description for the current language, then the first description
                // listed, then an empty string; with language "de" and only an "en" description,
                // the "en" text is used. ProgramAddress is the only string field here that is
                // checked for null, and it becomes an empty string when absent.
                settings.Add(f = new AVRSettings()
                {
                    Name = k.Properties.AVRSettings.Name.ToString(),
                    Title = (k.Properties.AVRSettings.Description[LanvaVo.Properties.Settings.Default.Language] ?? Enumerable.FirstOrDefault(k.Properties.AVRSettings.Description.Properties())?.Value ?? "").ToString(),
                    GroupName = k.Properties.AVRSettings.GroupName.ToString(),
                    ReleaseNote = k.Properties.AVRSettings.ReleaseNote.ToString(),
                    SelectedInterface = k.Properties.AVRSettings.Interface.ToString(),
                    SelectedProcessor = k.Properties.AVRSettings.Processor.ToString(),
                    InterfaceFreq = k.Properties.AVRSettings.InterfaceFreq.ToString(),
                    ProgramFLASH = k.Properties.AVRSettings.ProgramFlash,
                    ProgramAddress = k.Properties.AVRSettings.ProgramAddress == null ? "" : k.Properties.AVRSettings.ProgramAddress.ToString(),
                    ProgramPath = k.Properties.AVRSettings.FlashPath.ToString(),
                    ProgramBootloader = k.Properties.AVRSettings.ProgramBootloader,
                    BootloaderPath = k.Properties.AVRSettings.BootloaderPath.ToString(),
                    ProgramEEPROM = k.Properties.AVRSettings.ProgramEEPROM,
                    EEPROMPath = k.Properties.AVRSettings.EEPROMPath.ToString(),
                    ProgramFUSES = k.Properties.AVRSettings.ProgramFUSES,
                    FUSES = k.Properties.AVRSettings.FUSES.ToString(),
                    ProgramLOCK = k.Properties.AVRSettings.ProgramLOCK,
                    LOCKBIT = k.Properties.AVRSettings.LOCKBIT.ToString(),
                    ApplicableTo = lc
                });
                // NFV settings are optional; entries without them keep a null Firmware.
                if (k.Properties.NFVSettings != null)
                {
                    // Any failure while reading the NFV fields, such as an unknown brand, is
                    // swallowed. Because fw is attached only after all of its fields are read, the
                    // entry never gets a half-filled Firmware.
                    try
                    {
                        Firmware fw = new Firmware();
                        fw.DeviceBrand = (DeviceBrand)Enum.Parse(typeof(DeviceBrand), k.Properties.NFVSettings.DeviceBrand.ToString());
                        fw.ProgramPath = k.Properties.NFVSettings?.ProgramPath?.ToString();
                        fw.TextsPath = k.Properties.NFVSettings.TextsPath?.ToObject<IList<string>>();
                        fw.ScreensPath = k.Properties.NFVSettings.ScreensPath?.ToObject<IList<string>>();
                        f.Firmware = fw;
                    }
                    catch
                    { }
                }
            }
            // Assigning only after the loop means a failed load never exposes a partial list.
            FirmwareList = settings;
        }
    }
}
