/*
 * Programs STM32 targets through the ST-LINK command-line utility and lists the ST-LINK probes
 * that are attached. Each probe becomes a tool whose Title holds its serial number. Program passes
 * that Title back as "-c SN=", so every command addresses that one probe. Commands run through a
 * hidden cmd.exe session that reports the exit code on stderr, and any code above zero ends the
 * current sequence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using LanvaVo.Properties;
using LanvaVo.Resources;

namespace LanvaVo.Services
{
    public class SwdProgrammer : ProgrammerTool
    {
        /// <summary>
        /// Stays null when no candidate exists; commands are then skipped and report success.
        /// </summary>
        public static string StlinkcliPath = SwdProgrammer.GetSTLinkPath();
        /// <summary>
        /// The first existing path wins: the configured setting, then the ST-LINK Utility folder
        /// under both Program Files locations, then the drive root.
        /// </summary>
        private static string GetSTLinkPath()
        {
            string subPath = "STMicroelectronics\\STM32 ST-LINK Utility";
            string progName = "ST-LINK Utility\\ST-LINK_CLI.exe";
            string[] paths = { Settings.Default.ST_LINK_ProgramPath,
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\" + subPath + "\\" + progName,
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\" + subPath + "\\" + progName,
                    "C:\\" + progName };
            foreach (string path in paths)
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }

        private bool RunStLinkWithArgs(string args)
        {
            return RunStLinkWithArgs(args, out var stdout, out var stderr, -1);
        }

        /// <summary>
        /// Public and static so that discovery can call it. Both streams are read asynchronously
        /// before the wait, so neither pipe fills up and blocks the shell. Returns false only for
        /// an EXITCODE above zero, and logs that code.
        /// </summary>
        public static bool RunStLinkWithArgs(string args, out string stdout, out string stderr, int timeout = -1)
        {
            stdout = string.Empty;
            stderr = string.Empty;
            if (!string.IsNullOrEmpty(StlinkcliPath))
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
                string cmd1 = $"{StlinkcliPath[0]}:" + " & cd \"" + Path.GetDirectoryName(StlinkcliPath) + "\" & \"" + StlinkcliPath + "\" " + args,
                    cmd2 = "echo EXITCODE=%ERRORLEVEL% >&2 & exit";
                PublishLog(ProgrammerMessageType.Debug, "cmd: '" + cmd1 + "'");
                PublishLog(ProgrammerMessageType.Debug, "cmd: '" + cmd2 + "'");
                p.StandardInput.WriteLine(cmd1);
                p.StandardInput.WriteLine(cmd2);
                var stdoutTask = p.StandardOutput.ReadToEndAsync();
                var stderrTask = p.StandardError.ReadToEndAsync();
                p.WaitForExit(timeout); 

                stdout = stdoutTask.Result;
                // Keeps only the utility's own output, the text between cmd's echo of cmd1 and the
                // line where cmd2 is echoed.
                int ofs1 = stdout.IndexOf(cmd1) + cmd1.Length + 2;
                int ofs2 = stdout.LastIndexOf("\r\n", stdout.LastIndexOf(cmd2));
                stdout = stdout.Substring(ofs1, ofs2 - ofs1);
                stderr = stderrTask.Result;


                PublishLog(ProgrammerMessageType.Log, "stdout:\n" + stdout);
                PublishLog(ProgrammerMessageType.Log, "stderr:\n" + stderr);

                Match m = Regex.Match(stderr, @".*EXITCODE=(?<exitcode>\d+).*");
                if (m.Success)
                {
                    int exitCode = int.Parse(m.Groups["exitcode"].Value);
                    if (exitCode > 0)
                    {
                        PublishLog(ProgrammerMessageType.Error, $"{Lang.UnknownError}: {exitCode}");
                        return false;
                    }
                }
            }
            return true;
        }

        public static ICollection<ProgrammerTool> GetConnectedTools(ProgrammerService programmerService)
        {
            OnPublishLog = programmerService.PublishLog;
            List<ProgrammerTool> toolList = new List<ProgrammerTool>();
            if (string.IsNullOrEmpty(StlinkcliPath)) StlinkcliPath = SwdProgrammer.GetSTLinkPath();
            PublishLog(ProgrammerMessageType.Log, "Found st-link_cli: '" + StlinkcliPath + "'");
            RunStLinkWithArgs("-List", out string stdout, out string stderr);
            // Multiline without Singleline makes '.' stop at line ends, so the FW line must
            // directly follow the SN line. Captures run up to '\n' and can keep a trailing '\r',
            // which is why the serial is trimmed.
            Regex re = new Regex(@"SN: (?<sn>[^\n]*)\n.*FW: (?<fw>[^\n]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            string stdoutstderr = stdout + "\n" + stderr;
            MatchCollection myMatch = re.Matches(stdoutstderr);
            for (int i = 0; i < myMatch.Count; i++)
            {
                SwdProgrammer tool = new SwdProgrammer()
                {
                    Name = "ST-Link " + myMatch[i].Groups["fw"].Value.Substring(0, 2),
                    Title = myMatch[i].Groups["sn"].Value.Trim(),
                    Type = ToolType.SWD
                };
                toolList.Add(tool);
                PublishLog(ProgrammerMessageType.Log, "Found tool: " + tool.Name + " - " + tool.Title);
            }
            return toolList;
        }


        /// <summary>
        /// Sets readout protection to 0 and mass-erases, then flashes and optionally writes option
        /// bytes, returning at the first failed command.
        /// </summary>
        public override void Program(AVRSettings set)
        {
            // Chip Erase
            PublishLog(ProgrammerMessageType.Status, string.Empty);
            PublishLog(ProgrammerMessageType.Busy, "Chip Erase...");
            if (!RunStLinkWithArgs("-c SN=" + Title + " -OB RDP=0 -ME")) return;

            // Program Flash
            PublishLog(ProgrammerMessageType.Busy, "Program Flash...");
            // Flashing needs a valid file, the flag and a start address. If any is missing, the
            // three conditions are logged for diagnosis and the method moves on to the lock step.
            if (set.ProgramInfo?.IsOK == true && set.ProgramFLASH && !string.IsNullOrEmpty(set.ProgramAddress))
            {
                if (!RunStLinkWithArgs("-c SN=" + Title + " FREQ=" + set.InterfaceFreq + " -P \"" + set.ProgramInfo.FullName + "\" " + set.ProgramAddress + " -V")) return;
            }
            else
            {
                PublishLog(ProgrammerMessageType.Log, $"ProgramInfo:{set.ProgramInfo?.IsOK == true} ProgramFLASH:{set.ProgramFLASH} ProgramAddress:{set.ProgramAddress}");
            }

            if (!string.IsNullOrEmpty(set.LOCKBIT) && set.ProgramLOCK)
            {
                // Write LOCKBITS
                PublishLog(ProgrammerMessageType.Busy, "Program LOCKBIT...");
                // LOCKBIT is passed as raw option-byte arguments after -OB, not as a hex byte the
                // way the AVR tool uses it.
                if (!RunStLinkWithArgs("-c SN=" + Title + " -OB " + set.LOCKBIT)) return;
            }

            PublishLog(ProgrammerMessageType.Status, Lang.UploadSuccess + " " + Lang.PowerCycleNeeded);
        }
    }

}
