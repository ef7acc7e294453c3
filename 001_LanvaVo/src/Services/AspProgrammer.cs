/*
 * Programs AVR chips with avrdude and a USBasp adapter, and probes for such an adapter. The
 * avrdude path is resolved into a static field, and discovery resolves it again if it was not
 * found. Every avrdude run goes through a hidden cmd.exe session. That session changes to the
 * tool's folder, runs avrdude, then echoes the exit code to stderr. The instance wrapper turns
 * that code and known stderr phrases into localized errors, and Program runs erase, fuses, EEPROM,
 * flash and lock in that fixed order, stopping at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using LanvaVo.Properties;
using LanvaVo.Resources;

namespace LanvaVo.Services
{
    public class AspProgrammer : ProgrammerTool
    {
        /// <summary>
        /// Stays null when no candidate exists; runs are then skipped, and GetConnectedTools
        /// searches again.
        /// </summary>
        public static string AvrdudePath = AspProgrammer.GetAvrdudePath();

        /// <summary>
        /// Returns the first path that exists, so the configured setting wins over both Program
        /// Files folders, the application folder and the drive root; empty entries are skipped, and
        /// the result is null when none is found.
        /// </summary>
        private static string GetAvrdudePath()
        {
            string subPath = "avrdude\\avrdude.exe";
            string[] paths = { Settings.Default.AvrdudePath,
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)+"\\"+subPath,
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)+"\\"+subPath,
                    Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)+"\\"+subPath,
                    "C:\\"+subPath };
            foreach (string path in paths)
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// Only an EXITCODE above zero counts as failure, and the error shown is picked from stderr
        /// text. If no EXITCODE line appears, for example because no avrdude path was set and
        /// nothing ran, the result is true.
        /// </summary>
        private bool RunAvrdudeWithArgs(string args)
        {
            RunAvrdudeWithArgs(args, out string stdout, out string stderr, -1);
            Match m = Regex.Match(stderr, @".*EXITCODE=(?<exitcode>\d+).*");
            if (m.Success && int.Parse(m.Groups["exitcode"].Value) > 0)
            {
                if (stderr.IndexOf("error: could not find USB device") > 0)
                {
                    PublishLog(ProgrammerMessageType.Error, Lang.NoProgrammerConnected);
                }
                else if (stderr.IndexOf("error: program enable: target doesn't answer. 1") > 0)
                {
                    PublishLog(ProgrammerMessageType.Error, Lang.NoBoardConnected);
                }
                else if (stderr.IndexOf("Expected signature for") > 0)
                {
                    PublishLog(ProgrammerMessageType.Error, Lang.WrongBoardConnected);
                }
                else if (args.Contains("-V -n -U eeprom"))
                {
                    PublishLog(ProgrammerMessageType.Log, "No eeprom data in .elf file.\n");
                }
                else
                {
                    PublishLog(ProgrammerMessageType.Error, Lang.UnknownError);
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Static so that discovery can call it before any tool exists; the outputs stay empty when
        /// no path is set.
        /// </summary>
        private static void RunAvrdudeWithArgs(string args, out string stdout, out string stderr, int timeout = -1)
        {
            stdout = string.Empty;
            stderr = string.Empty;
            if (!string.IsNullOrEmpty(AvrdudePath))
            {
                var psi = new ProcessStartInfo("cmd.exe")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                };
                var p = new Process { StartInfo = psi };
                p.Start();
                // The drive is switched first because cd alone does not change the drive in cmd.
                // cmd2 writes avrdude's exit code to stderr as EXITCODE=n and closes the shell,
                // which lets WaitForExit return.
                string cmd1 = $"{AvrdudePath[0]}:" + " & cd \"" + Path.GetDirectoryName(AvrdudePath) + "\" & \"" + AvrdudePath + "\" " + args,
                    cmd2 = "echo EXITCODE=%ERRORLEVEL% >&2 & exit";
                PublishLog(ProgrammerMessageType.Debug, "cmd: '" + cmd1 + "'");
                PublishLog(ProgrammerMessageType.Debug, "cmd: '" + cmd2 + "'");
                p.StandardInput.WriteLine(cmd1);
                p.StandardInput.WriteLine(cmd2);
                var outTask = p.StandardOutput.ReadToEndAsync();
                var errTask = p.StandardError.ReadToEndAsync();
                p.WaitForExit(timeout);

                stdout = outTask.Result;
                // Drops cmd's echo of the commands: the kept text starts two characters (the CRLF)
                // after the echoed cmd1 and ends at the last line break before cmd2 is echoed.
                int ofs1 = stdout.IndexOf(cmd1) + cmd1.Length + 2;
                int ofs2 = stdout.LastIndexOf("\r\n", stdout.LastIndexOf(cmd2));
                stdout = stdout.Substring(ofs1, ofs2 - ofs1);
                // stderr and stdout are both drained concurrently while the process runs.
                stderr = errTask.Result;


                PublishLog(ProgrammerMessageType.Log, "stdout:\n" + stdout);
                PublishLog(ProgrammerMessageType.Log, "stderr:\n" + stderr);
            }
        }

        /// <summary>
        /// Points the static log at the service and runs a verbose avrdude probe. It builds at most
        /// one tool from the vendor and product strings found, and returns an empty list when none
        /// match.
        /// </summary>
        public static ICollection<ProgrammerTool> GetConnectedTools(ProgrammerService programmerService)
        {
            OnPublishLog = programmerService.PublishLog;
            List<ProgrammerTool> toolList = new List<ProgrammerTool>();
            if (string.IsNullOrEmpty(AvrdudePath)) AvrdudePath = AspProgrammer.GetAvrdudePath();
            PublishLog(ProgrammerMessageType.Log, "Found avrdude: '" + AvrdudePath + "'");
            RunAvrdudeWithArgs("-c usbasp -p m128 -vv", out string stdout, out string stderr);
            // Singleline lets .* cross line breaks; each capture stops at the first '<', so "seen
            // product ->USBasp<-" gives the Name "USBasp".
            Regex re = new Regex(".*seen device from vendor ->(?<vendor>[^<]*)<-.*seen product ->(?<product>[^<]*)<-.*", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // The two streams are joined so the lines are found in whichever stream carries them.
            string stdoutstderr = stdout + "\n" + stderr;
            MatchCollection myMatch = re.Matches(stdoutstderr);
            if (myMatch.Count > 0)
            {
                AspProgrammer tool = new AspProgrammer()
                {
                    Name = myMatch[0].Groups["product"].Value,
                    Title = myMatch[0].Groups["vendor"].Value,
                    Type = ToolType.ASP
                };
                toolList.Add(tool);
                PublishLog(ProgrammerMessageType.Log, "Found tool: " + tool.Name + " - " + tool.Title);
            }
            return toolList;
        }


        /// <summary>
        /// Each enabled step is its own avrdude call, and any false result returns at once, so
        /// later steps never run after a failure and success is reported only at the end.
        /// </summary>
        public override void Program(AVRSettings set)
        {
            // Chip Erase
            string arg = "-c usbasp -p " + set.SelectedProcessor, eraseFreq = "-B 10", flashProgramFreq = eraseFreq;
            // Erase, fuse and lock steps always use -B 10. Flash and EEPROM steps switch to -B 1
            // only when InterfaceFreq is exactly "1mhz", which is case-sensitive.
            if (!string.IsNullOrEmpty(set.InterfaceFreq) && set.InterfaceFreq.Equals("1mhz")) flashProgramFreq = "-B 1";
            PublishLog(ProgrammerMessageType.Status, string.Empty);
            PublishLog(ProgrammerMessageType.Busy, "Chip Erase...");
            if (!RunAvrdudeWithArgs(arg + " " + eraseFreq + " -e")) return;

            if (!string.IsNullOrEmpty(set.FUSES) && set.ProgramFUSES)
            {
                // Write fuses
                PublishLog(ProgrammerMessageType.Busy, "Program FUSES...");
                // FUSES is read as hex byte pairs: "E2D9FF" writes lfuse 0xE2, hfuse 0xD9 and
                // efuse 0xFF, and four characters write no efuse. Fewer than four characters make
                // Substring throw.
                string fuses_LFUSE = "-U lfuse:w:0x" + set.FUSES.ToUpper().Substring(0, 2) + ":m";
                string fuses_HFUSE = "-U hfuse:w:0x" + set.FUSES.ToUpper().Substring(2, 2) + ":m";
                string fuses_EFUSE = set.FUSES.Length > 4 ? "-U efuse:w:0x" + set.FUSES.ToUpper().Substring(4, 2) + ":m" : "";
                if (!RunAvrdudeWithArgs(arg + " " + eraseFreq + " " + fuses_LFUSE + " " + fuses_HFUSE + " " + fuses_EFUSE)) return;
            }

            if (set.EEPROMInfo?.IsOK == true && set.ProgramEEPROM)
            {
                // Write eeprom block
                PublishLog(ProgrammerMessageType.Busy, "Program EEPROM... ");
                // Maps the file extension to avrdude's format suffix: .elf to :e, .hex to :i, .bin
                // to :r. Other extensions are passed through in lower case.
                string ext = Path.GetExtension(set.EEPROMInfo.FullName).ToLowerInvariant().Replace(".elf", ":e").Replace(".hex", ":i").Replace(".bin", ":r");
                // -D stops avrdude from erasing flash again, since the chip was already erased
                // above.
                if (!RunAvrdudeWithArgs(arg + " " + flashProgramFreq + " -D -U eeprom:w:\"" + set.EEPROMInfo.FullName + "\"" + ext)) return;
            }

            string programMsg = string.Empty;
            // The bootloader and program images are gathered into this one command, so both are
            // written in a single avrdude session.
            string lowSpeedProgramCmd = arg + " " + flashProgramFreq + " -D";

            if (set.BootloaderInfo?.IsOK == true && set.ProgramBootloader)
            {
                programMsg += "Program Bootloaader... ";
                string ext = Path.GetExtension(set.BootloaderInfo.FullName).ToLowerInvariant().Replace(".elf", ":e").Replace(".hex", ":i").Replace(".bin", ":r");
                lowSpeedProgramCmd += " -U flash:w:\"" + set.BootloaderInfo.FullName + "\"" + ext;
            }

            if (set.ProgramInfo?.IsOK == true && set.ProgramFLASH)
            {
                // Write program block
                programMsg += "Program Flash... ";
                string ext = Path.GetExtension(set.ProgramInfo.FullName).ToLowerInvariant().Replace(".elf", ":e").Replace(".hex", ":i").Replace(".bin", ":r");
                lowSpeedProgramCmd += " -U flash:w:\"" + set.ProgramInfo.FullName + "\"" + ext;

                //  Test .elf for included eeprom data
                if (Path.GetExtension(set.ProgramInfo.FullName).Equals(".elf", StringComparison.OrdinalIgnoreCase))
                {
                    PublishLog(ProgrammerMessageType.Log, "Testing .elf file for eeprom data.");
                    // A dry run: -n writes nothing and -V skips verify. Its success is taken as
                    // proof that the .elf holds EEPROM data, and the same EEPROM write is then
                    // added to the combined flash command.
                    if (RunAvrdudeWithArgs(arg + " " + flashProgramFreq + " -D -V -n -U eeprom:w:\"" + set.ProgramInfo.FullName + "\"" + ext))
                    {
                        PublishLog(ProgrammerMessageType.Log, "Found eeprom data.\n");
                        lowSpeedProgramCmd += " -U eeprom:w:\"" + set.ProgramInfo.FullName + "\"" + ext;
                    }
                }
            }

            // Skipped when neither bootloader nor program is enabled and valid, so an empty flash
            // command is never sent.
            if (!string.IsNullOrEmpty(programMsg))
            {
                PublishLog(ProgrammerMessageType.Busy, programMsg);
                if (!RunAvrdudeWithArgs(lowSpeedProgramCmd)) return;
            }

            if (!string.IsNullOrEmpty(set.LOCKBIT) && set.ProgramLOCK)
            {
                // Write LOCKBITS
                PublishLog(ProgrammerMessageType.Busy, "Program LOCKBIT...");
                string lockbits = set.LOCKBIT.ToUpper();
                // Lock bits go last, without verification; "3f" becomes -U lock:w:0x3F:m.
                if (!RunAvrdudeWithArgs(arg + " " + eraseFreq + " -V -U lock:w:0x" + lockbits + ":m")) return;
            }

            PublishLog(ProgrammerMessageType.Status, Lang.UploadSuccess ?? "");
        }
    }
}
