/*
 * Discovers connected programming tools and writes AVRSettings profiles to a target through the
 * external atprogram executable. ProgrammerService loads the tool list at construction, and again
 * whenever UsbWatcher reports a device-list change, using at most one pending Task. Each reload
 * clears Logs and concatenates the results of AspProgrammer, AvrProgrammer, SwdProgrammer and
 * UsbProgrammer. Log output goes through the static ProgrammerTool.OnPublishLog, which
 * AvrProgrammer.GetConnectedTools points at the service's PublishLog. AvrProgrammer runs each
 * atprogram command inside a cmd.exe session and recovers the exit code from a line echoed to
 * stderr. Program chains info, erase, fuse, image and lock-bit steps and stops at the first
 * failure.
 */
using LanvaVo.Annotations;
using LanvaVo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Documents;

namespace LanvaVo.Services
{
    public class ProgrammerService : INotifyPropertyChanged
    {
        private IList<ProgrammerTool> tools = new List<ProgrammerTool>();

        private Action<ProgrammerMessageType, string> onPublishLog;

        /// <summary>
        /// Reload queued by a USB event; while it is non-null, further events are ignored until
        /// LoadTools sets it back to null.
        /// </summary>
        private Task _task;




        public string AppDataPath
        {
            get
            {
                return _appDataPath;
            }
        }
        public IList<ProgrammerTool> Tools
        {
            get => tools;

            set
            {
                if (Equals(tools, value))
                {
                    return;
                }

                tools = value;
                OnPropertyChanged();
            }
        }

        public Action<ProgrammerMessageType, string> OnPublishLog
        {
            get => onPublishLog;

            set
            {
                if (Equals(onPublishLog, value))
                {
                    return;
                }

                onPublishLog = value;
                OnPropertyChanged();
            }
        }



        private List<string> logs = new List<string>();
        /// <summary>
        /// Computed once per process from the local application-data folder, with a trailing
        /// backslash appended; AppDataPath exposes it read-only.
        /// </summary>
        private static string _appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\";

        /// <summary>
        /// LoadTools is async void, so the constructor returns before the first tool list arrives
        /// and Tools is an empty list until then. UsbWatcher is taken from the service locator, so
        /// it must be registered before this service is built.
        /// </summary>
        public ProgrammerService()
        {


            LoadTools();


            var usbWatcher = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<UsbWatcher>();
            usbWatcher.UsbDeviceListChanged += UsbDeviceListChanged;
        }
        private void UsbDeviceListChanged(object sender, EventArrivedEventArgs e)
        {

            // Locks on the service instance so two concurrent events cannot both see _task as null
            // and start two reloads.
            lock (this)
            {
                // start task if there is no task
                if (_task == null)
                {
                    // LoadTools is async void, so this Task completes at LoadTools' first await;
                    // _task is cleared only when LoadTools reaches its end.
                    _task = new Task(() => LoadTools());
                    _task.Start();
                }
            }
        }

        private async void LoadTools()
        {
            // Waits one second before enumerating; together with the pending-_task check, USB
            // events arriving during this wait or the enumeration cause no extra reload.
            await Task.Run(() => { Thread.Sleep(1000); });
            // Enumeration, including the atprogram process runs, happens on the thread pool so the
            // caller is not blocked.
            var tools = await Task.Run(() => GetConnectedTools());
            Tools = tools;

            // Clearing _task reopens the gate, so the next USB event can queue another reload.
            _task = null;

        }


        public List<string> Logs
        {
            get => logs;
            set
            {
                if (Equals(logs, value))
                {
                    return;
                }

                logs = value;
                OnPropertyChanged();
            }
        }

        public void PublishLog(ProgrammerMessageType messageType, string message)
        {
            // Forwards to the callback when one is set; only when none is set does the message go
            // into Logs, with null stored as an empty string.
            OnPublishLog?.Invoke(messageType, message);

            // send to theLog
            if (OnPublishLog == null)
            {
                Logs.Add(message ?? "");
            }
        }

        private IList<ProgrammerTool> GetConnectedTools()
        {
            // Logs is cleared before each enumeration, so fallback messages from earlier reloads
            // are dropped.
            Logs.Clear();
            var tools = new List<ProgrammerTool>();
            // The four tool families are queried in this order and their results concatenated;
            // AvrProgrammer.GetConnectedTools uses the passed service to route its log output.
            tools.AddRange(AspProgrammer.GetConnectedTools(this));
            tools.AddRange(AvrProgrammer.GetConnectedTools(this));
            tools.AddRange(SwdProgrammer.GetConnectedTools(this));
            tools.AddRange(UsbProgrammer.GetConnectedTools(this));
            return tools;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Base for one detected programmer, through which Program writes an AVRSettings profile.
    /// OnPublishLog is static, so one callback is shared by every tool instance and subclass, and
    /// the last assignment wins.
    /// </summary>
    public abstract class ProgrammerTool
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public ToolType Type { get; set; }
        public string Interface { get; set; }

        public static Action<ProgrammerMessageType, string> OnPublishLog { get; set; }

        public abstract void Program(AVRSettings set);

        protected static void PublishLog(ProgrammerMessageType messageType, string message)
        {
            OnPublishLog?.Invoke(messageType, message);
        }
    }


    public class AvrProgrammer : ProgrammerTool
    {
        /// <summary>
        /// Resolved once when the class is initialized; GetConnectedTools resolves it again if it
        /// is null or empty, so an install added later is picked up at the next reload.
        /// </summary>
        public static string AtprogramPath = GetAtProgramPath();

        /// <summary>
        /// Returns the first candidate that is non-empty and exists on disk, checked in this order:
        /// the configured ATProgramPath setting, the Program Files (x86) install, the Program Files
        /// install, then the drive root. Returns null when none exists.
        /// </summary>
        private static string GetAtProgramPath()
        {
            string installdir = @"Atmel\Studio\7.0";
            string atprogram = @"atbackend\atprogram.exe";
            var paths = new string[]
            {

                Properties.Settings.Default.ATProgramPath, // from cfg-file
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\" + installdir + "\\" + atprogram,
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\" + installdir + "\\" + atprogram,
                @"C:\" + atprogram
            };
            foreach (var path in paths)
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes double quotes, the cmd.exe operator characters &amp; | &lt; &gt; ^, percent
        /// signs and line breaks, because the value is pasted into a line typed into cmd.exe.
        /// Example: "atmega328p &amp; x" becomes "atmega328p  x". Null or empty input is returned
        /// unchanged.
        /// </summary>
        private static string CleanArg(string value)
        {
            return string.IsNullOrEmpty(value) ? value : System.Text.RegularExpressions.Regex.Replace(value, "[\"&|<>^%\r\n]", "");
        }

        /// <summary>
        /// Paths lose only quotes, percent signs and line breaks, because the caller wraps them in
        /// double quotes, inside which &amp; and similar characters are taken literally by cmd.exe.
        /// </summary>
        private static string CleanPath(string value)
        {
            return string.IsNullOrEmpty(value) ? value : System.Text.RegularExpressions.Regex.Replace(value, "[\"%\r\n]", "");
        }

        /// <summary>
        /// Returns false when an EXITCODE=n line appears in stderr with n above zero, after
        /// publishing a localized reason taken from the combined output. Example: "EXITCODE=0"
        /// gives true, "EXITCODE=1" gives false.
        /// </summary>
        private bool RunAtprogramWithArgs(string args)
        {
            string stdout;
            string stderr;

            RunAtprogramWithArgs(args, out stdout, out stderr);

            var match = System.Text.RegularExpressions.Regex.Match(stderr, @".*EXITCODE=(?<exitcode>\d+).*");
            if (match.Success && int.Parse(match.Groups["exitcode"].Value) > 0)
            {
                var errorMsg = stdout + stderr;
                // no programmer connected
                if (errorMsg.IndexOf("Could not find tool") > 0)
                {
                    PublishLog(ProgrammerMessageType.Error, Resources.Lang.NoProgrammerConnected);
                }
                // no target connected
                else if (errorMsg.IndexOf("Make sure that you specify the correct arguments for your device") > 0)
                {
                    PublishLog(ProgrammerMessageType.Error, Resources.Lang.NoBoardConnected ?? "");
                }
                // board mismatch
                else if (errorMsg.IndexOf("Unexpected signature") > 0)
                {
                    PublishLog(ProgrammerMessageType.Error, Resources.Lang.WrongBoardConnected);
                }
                else
                {
                    PublishLog(ProgrammerMessageType.Error, Resources.Lang.UnknownError);
                }
                return false;
            }
            return true;
        }




        /// <summary>
        /// Runs atprogram inside an interactive cmd.exe that is fed two lines on standard input;
        /// stdout and stderr stay empty when AtprogramPath is unset. timeout goes to WaitForExit,
        /// where -1 waits without limit.
        /// </summary>
        private static void RunAtprogramWithArgs(string args, out string stdout, out string stderr, int timeout = -1)
        {
            stdout = string.Empty;
            stderr = string.Empty;
            if (!string.IsNullOrEmpty(AtprogramPath))
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                };
                var process = new System.Diagnostics.Process()
                {
                    StartInfo = startInfo
                };
                process.Start();
                // Switches to the executable's drive (first character of the path plus a colon),
                // changes into its folder and runs the quoted executable with args. Example:
                // C:\T\atprogram.exe with "list" gives: C: & cd "C:\T" & "C:\T\atprogram.exe"
                // list.
                var cmd = $"{AtprogramPath[0]}:" + " & cd \"" + Path.GetDirectoryName(AtprogramPath) + "\" & \"" + AtprogramPath + "\" " + args;
                // Writes atprogram's exit status to stderr as EXITCODE=n, which the bool overload
                // parses, and then closes cmd.exe so WaitForExit can return.
                var exitcmd = "echo EXITCODE=%ERRORLEVEL% >&2 & exit";

                PublishLog(ProgrammerMessageType.Debug, "cmd: '" + cmd + "'");
                PublishLog(ProgrammerMessageType.Debug, "cmd: '" + exitcmd + "'");

                process.StandardInput.WriteLine(cmd);
                process.StandardInput.WriteLine(exitcmd);

                // Waiting before reading a redirected stream can block if a pipe buffer fills.
                // Both streams are read in the background while waiting for exit.
                var stdoutTask = process.StandardOutput.ReadToEndAsync();
                var stderrTask = process.StandardError.ReadToEndAsync();
                process.WaitForExit(timeout);

                stdout = stdoutTask.Result;
                // cmd.exe echoes each typed line into stdout, so the slice keeps only the text
                // after the echoed cmd line (plus 2 for its CRLF) and before the line break that
                // precedes the echoed exit line, leaving atprogram's own output.
                int s = stdout.IndexOf(cmd) + cmd.Length + 2;
                int l = stdout.LastIndexOf("\r\n", stdout.LastIndexOf(exitcmd));
                stdout = stdout.Substring(s, l - s);
                stderr = stderrTask.Result;

                PublishLog(ProgrammerMessageType.Log, "stdout:\n" + stdout);
                PublishLog(ProgrammerMessageType.Log, "stderr:\n" + stderr);
            }
        }

        public static ICollection<ProgrammerTool> GetConnectedTools(ProgrammerService programmerService)
        {
            // Points the shared static logger at this service before anything is logged.
            OnPublishLog = programmerService.PublishLog;

            var connectedTools = new List<ProgrammerTool>();

            if (string.IsNullOrEmpty(AtprogramPath))
            {
                AtprogramPath = GetAtProgramPath();
            }

            PublishLog(ProgrammerMessageType.Log, "Found atprogram: '" + AtprogramPath + "'");

            string stdout;
            string stderr;

            RunAtprogramWithArgs("list", out stdout, out stderr);


            // Each non-empty line is split into a first word, which becomes the upper-cased Name,
            // and the rest, which becomes the Title; lines whose first word is exactly lowercase
            // "simulator" are skipped. Example: "atmelice   J123" gives Name ATMELICE and Title
            // J123.
            foreach (var line in stdout.Split('\r', '\n'))
            {
                if (line.Length != 0)
                {
                    var match = System.Text.RegularExpressions.Regex.Match(line, @"(\w+)\s+(.+)");
                    if (match.Success && match.Groups.Count >= 3)
                    {
                        if (match.Groups[1].Value != "simulator")
                        {
                            var connectedTool = new AvrProgrammer
                            {
                                Name = match.Groups[1].Value.ToUpper(),
                                Title = match.Groups[2].Value,
                                Type = ToolType.AVR,
                            };
                            connectedTools.Add(connectedTool);
                            PublishLog(ProgrammerMessageType.Log, "Found tool: " + connectedTool.Name + " - "
                                                                  + connectedTool.Title);
                        }
                    }
                }
            }
            return connectedTools;
        }

        /// <summary>
        /// Steps run in a fixed order: info, chip erase, fuses, flash, EEPROM, bootloader, lock
        /// bits. Each step returns at once on failure, so UploadSuccess is published only when
        /// every attempted step succeeded. An empty Status message is published first.
        /// </summary>
        public override void Program(AVRSettings set)
        {
            PublishLog(ProgrammerMessageType.Status, string.Empty);

            // Example: Name ATMELICE, SelectedProcessor atmega328p and SelectedInterface ISP give
            // "-q -t ATMELICE -d atmega328p -i ISP".
            var commonArgs = "-q" +
                             " -t " + CleanArg(Name) +
                             " -d " + CleanArg(set.SelectedProcessor) +
                             " -i " + CleanArg(set.SelectedInterface);

            // Only the flash, EEPROM and bootloader writes use the configured clock; the info,
            // erase, fuse and lock-bit commands are always sent at 125khz.
            var clockArg = "-cl 125khz";
            if (!string.IsNullOrEmpty(set.InterfaceFreq))
            {
                clockArg = "-cl " + CleanArg(set.InterfaceFreq);
            }

            PublishLog(ProgrammerMessageType.Busy, "Chip Info...");
            if (!RunAtprogramWithArgs(commonArgs + " -cl 125khz info"))
            {
                return;
            }

            PublishLog(ProgrammerMessageType.Busy, "Chip Erase...");
            // The erase runs before any write, whichever steps are enabled.
            if (!RunAtprogramWithArgs(commonArgs + " -cl 125khz chiperase"))
            {
                return;
            }

            if (!string.IsNullOrEmpty(set.FUSES) && set.ProgramFUSES)
            {
                PublishLog(ProgrammerMessageType.Busy, "Program FUSES...");
                if (!RunAtprogramWithArgs(commonArgs + " -cl 125khz write -fs --values " + CleanArg(set.FUSES).ToUpper()))
                {
                    return;
                }
            }

            // A file step needs both its enable flag and a non-null FileSourceInfo with IsOK true;
            // otherwise it is skipped without being treated as a failure.
            if ((set.ProgramInfo?.IsOK ?? false) && set.ProgramFLASH)
            {
                PublishLog(ProgrammerMessageType.Busy, "Program Flash...");
                if (!RunAtprogramWithArgs(commonArgs + " " + clockArg + " program --verify -f \"" + CleanPath(set.ProgramInfo.FullName) + "\""))
                {
                    return;
                }
            }

            if ((set.EEPROMInfo?.IsOK ?? false) && set.ProgramEEPROM)
            {
                PublishLog(ProgrammerMessageType.Busy, "Program EEPROM...");
                if (!RunAtprogramWithArgs(commonArgs + " " + clockArg + " program --verify -ee -f \"" + CleanPath(set.EEPROMInfo.FullName) + "\""))
                {
                    return;
                }
            }

            // The bootloader image is written after the flash image with the same program command,
            // with no erase in between.
            if ((set.BootloaderInfo?.IsOK ?? false) && set.ProgramBootloader)
            {
                PublishLog(ProgrammerMessageType.Busy, "Program BOOTLOADER...");
                if (!RunAtprogramWithArgs(commonArgs + " " + clockArg + " program --verify -f \"" + CleanPath(set.BootloaderInfo.FullName) + "\""))
                {
                    return;
                }
            }

            // Lock bits are written last, after every image write and verify.
            if (!string.IsNullOrEmpty(set.LOCKBIT) && set.ProgramLOCK)
            {
                PublishLog(ProgrammerMessageType.Busy, "Program LOCKBIT...");
                if (!RunAtprogramWithArgs(commonArgs + " -cl 125khz write -lb --values " + CleanArg(set.LOCKBIT).ToUpper()))
                {
                    return;
                }
            }

            PublishLog(ProgrammerMessageType.Status, Resources.Lang.UploadSuccess);
        }


    }
}
