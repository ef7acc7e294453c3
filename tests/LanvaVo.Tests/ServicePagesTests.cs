/*
 * Drives the service pages' logic without their views. The three programmer classes run against a
 * shell script named cmd.exe placed first on PATH, and their debug log is parsed back into the
 * command lines they typed. The texts resource is sent to a ZEXNv4 peer and rendered into a
 * ZEXN800 image. A config-templates cache file is read under different user roles. The static
 * constructor sets up the tool folder once. Tool sets what the script answers and routes the
 * programmers' log into this instance's list, which Runs and the asserts read. xUnit builds a new
 * instance per test, so each test has its own log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.Resources;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using LanvaVo.View;
using Microsoft.Practices.Unity;
using Xunit;

namespace LanvaVo.Tests
{
    /// <summary>
    /// The service pages' jobs below their views: the command lines each programmer types into
    /// cmd.exe and what it reads back from the tool, the texts resource a welder is sent, and the
    /// device models and templates a user's roles open.
    /// The programmer tools themselves never run: cmd.exe is a stand-in that echoes what it is
    /// typed and gives the tool output and exit code the test sets.
    /// </summary>
    public class ServicePagesTests
    {
        #region Programmers

        /// <summary>
        /// One folder per run, made unique with a GUID; it holds the script and the firmware files,
        /// and the three tool paths point into it.
        /// </summary>
        static readonly string ToolDir = Path.Combine(Path.GetTempPath(), "svcpages " + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs once before the first test. The folder and script are created, made executable and
        /// put first on PATH so the programmers find cmd.exe there. The tool executables named
        /// below are never created.
        /// </summary>
        static ServicePagesTests()
        {
            Directory.CreateDirectory(ToolDir);
            // The script echoes each line it is typed with CRLF, then prints TOOL_OUT to stdout
            // and TOOL_ERR to stderr. A line starting with "echo EXITCODE" instead makes it write
            // EXITCODE= and TOOL_EXIT to stderr, then exit.
            var cmd = Path.Combine(ToolDir, "cmd.exe");
            // Stand-in for Windows cmd.exe (test only).
            File.WriteAllText(cmd, "#!/bin/sh\nwhile IFS= read -r line; do\n  printf '%s\\r\\n' \"$line\"\n" +
                "  case \"$line\" in \"echo EXITCODE\"*) echo \"EXITCODE=$TOOL_EXIT\" >&2; exit 0;; esac\n" +
                "  printf '%s\\r\\n' \"$TOOL_OUT\"\n  printf '%s\\n' \"$TOOL_ERR\" >&2\ndone\n");
            // chmod is awaited so the script is executable before any test starts a shell.
            System.Diagnostics.Process.Start("chmod", "+x \"" + cmd + "\"").WaitForExit();
            // ToolDir goes first so its cmd.exe is found before any other on PATH.
            Environment.SetEnvironmentVariable("PATH", ToolDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            AvrProgrammer.AtprogramPath = Path.Combine(ToolDir, "atprogram.exe");
            AspProgrammer.AvrdudePath = Path.Combine(ToolDir, "avrdude.exe");
            SwdProgrammer.StlinkcliPath = Path.Combine(ToolDir, "ST-LINK_CLI.exe");
        }

        /// <summary>
        /// Every (type, text) pair the programmers publish, in order; Runs and the last-message
        /// asserts read it.
        /// </summary>
        readonly List<(ProgrammerMessageType Type, string Text)> log = new List<(ProgrammerMessageType, string)>();

        /// <summary>
        /// The script expands these variables on every run, so the values apply to all runs until
        /// the next call. OnPublishLog is static, so it is re-pointed at this instance's log each
        /// time.
        /// </summary>
        void Tool(string stdout = "", string stderr = "", int exit = 0)
        {
            Environment.SetEnvironmentVariable("TOOL_OUT", stdout);
            Environment.SetEnvironmentVariable("TOOL_ERR", stderr);
            Environment.SetEnvironmentVariable("TOOL_EXIT", exit.ToString());
            ProgrammerTool.OnPublishLog = (t, m) => log.Add((t, m));
        }

        /// <summary>The arguments of each tool run, in order, as the programmer typed them.</summary>
        List<string> Runs(string toolPath)
        {
            // A command line is recognised by the quoted tool path plus a space. The text after it
            // is the argument list, with any trailing single quote trimmed. For example, a Debug
            // line holding "…atprogram.exe" -q -t … yields "-q -t …".
            var marker = "\"" + toolPath + "\" ";
            return log.Where(l => l.Type == ProgrammerMessageType.Debug && l.Text.Contains(marker))
                .Select(l => l.Text.Substring(l.Text.IndexOf(marker) + marker.Length).TrimEnd('\'')).ToList();
        }

        /// <summary>
        /// A firmware file; the program finds it as folder + "\\" + name, which on Linux names a
        /// file beside the folder.
        /// </summary>
        static string Image(string name)
        {
            // Writes a one-line Intel HEX end-of-file record under the backslash name; the
            // returned path is the Path.Combine form the job carries.
            File.WriteAllText(ToolDir + "\\" + name, ":00000001FF");
            return Path.Combine(ToolDir, name);
        }

        static AVRSettings Job(string flash)
        {
            // Every step is enabled (fuses, lock bits, flash, EEPROM, bootloader), so each
            // programmer's full sequence shows in the log; only the flash file name varies.
            return new AVRSettings
            {
                SelectedProcessor = "m128", SelectedInterface = "ISP", InterfaceFreq = "1mhz",
                ProgramFUSES = true, FUSES = "e2d9ff", ProgramLOCK = true, LOCKBIT = "fc",
                ProgramFLASH = true, ProgramPath = Image(flash),
                ProgramEEPROM = true, EEPROMPath = Image("ee.hex"),
                ProgramBootloader = true, BootloaderPath = Image("boot.hex"),
            };
        }

        [Fact]
        public void AtprogramRunsInfoEraseFusesMemoriesThenLockBitsWithShellCharactersStripped()
        {
            Tool();
            var job = Job("fw.hex");
            // The expected -d atmega128calc shows the double quote and the & removed before the
            // name reaches the command line.
            job.SelectedProcessor = "atmega128\"&calc";
            new AvrProgrammer { Name = "atmelice", Type = ToolType.AVR }.Program(job);

            // Every run starts with the same options. Info, erase, fuses and lock bits run at
            // 125khz, while the three memory writes use the job's 1mhz. Lock bits come last.
            var common = "-q -t atmelice -d atmega128calc -i ISP ";
            Assert.Equal(new[]
            {
                common + "-cl 125khz info",
                common + "-cl 125khz chiperase",
                common + "-cl 125khz write -fs --values E2D9FF",
                common + "-cl 1mhz program --verify -f \"" + job.ProgramInfo.FullName + "\"",
                common + "-cl 1mhz program --verify -ee -f \"" + job.EEPROMInfo.FullName + "\"",
                common + "-cl 1mhz program --verify -f \"" + job.BootloaderInfo.FullName + "\"",
                common + "-cl 125khz write -lb --values FC",
            }, Runs(AvrProgrammer.AtprogramPath));
            // The job ends with a success status as its last message.
            Assert.Equal((ProgrammerMessageType.Status, Lang.UploadSuccess), log.Last());
        }

        [Fact]
        public void AvrdudeWritesBootloaderFlashAndTheElfsEepromInOneRun()
        {
            Tool();
            var job = Job("fw.elf");
            // With an .elf flash image the runs go erase, fuses, the EEPROM .hex, a check of the
            // .elf, one combined write, then lock bits.
            new AspProgrammer { Name = "USBasp", Type = ToolType.ASP }.Program(job);

            string boot = job.BootloaderInfo.FullName, elf = job.ProgramInfo.FullName;
            Assert.Equal(new[]
            {
                "-c usbasp -p m128 -B 10 -e",
                "-c usbasp -p m128 -B 10 -U lfuse:w:0xE2:m -U hfuse:w:0xD9:m -U efuse:w:0xFF:m",
                "-c usbasp -p m128 -B 1 -D -U eeprom:w:\"" + job.EEPROMInfo.FullName + "\":i",
                // A dry run that succeeds only when the .elf holds eeprom data.
                "-c usbasp -p m128 -B 1 -D -V -n -U eeprom:w:\"" + elf + "\":e",
                "-c usbasp -p m128 -B 1 -D -U flash:w:\"" + boot + "\":i -U flash:w:\"" + elf + "\":e -U eeprom:w:\"" + elf + "\":e",
                "-c usbasp -p m128 -B 10 -V -U lock:w:0xFC:m",
            }, Runs(AspProgrammer.AvrdudePath));
            Assert.Equal((ProgrammerMessageType.Status, Lang.UploadSuccess), log.Last());
        }

        [Fact]
        public void StLinkErasesFlashesAtTheAddressAndSetsOptionBytesOnTheProbeBySerial()
        {
            Tool();
            // No processor or interface is set: the ST-Link runs use only the job's frequency,
            // address, flash file and lock-bit text.
            var job = new AVRSettings { InterfaceFreq = "4000", ProgramFLASH = true, ProgramPath = Image("fw.bin"), ProgramAddress = "0x08000000", ProgramLOCK = true, LOCKBIT = "RDP=1" };
            new SwdProgrammer { Name = "ST-Link V2", Title = "066DFF", Type = ToolType.SWD }.Program(job);

            // Read protection is lowered (RDP=0) before the mass erase. The flash is written at
            // the job's address with verify, and the LOCKBIT text is applied last as an option
            // byte. Every run names the probe by its Title.
            Assert.Equal(new[]
            {
                "-c SN=066DFF -OB RDP=0 -ME",
                "-c SN=066DFF FREQ=4000 -P \"" + job.ProgramInfo.FullName + "\" 0x08000000 -V",
                "-c SN=066DFF -OB RDP=1",
            }, Runs(SwdProgrammer.StlinkcliPath));
            // The success message also tells the user that a power cycle is needed.
            Assert.Equal((ProgrammerMessageType.Status, Lang.UploadSuccess + " " + Lang.PowerCycleNeeded), log.Last());
        }

        /// <summary>
        /// Each row pairs the stderr of a failing run (exit code 3) with the name of the Lang
        /// property expected. Null means the SWD text matched nothing, and the message becomes
        /// UnknownError plus the exit code. An unmatched ASP text gives plain UnknownError, as the
        /// stk500 row shows.
        /// </summary>
        [Theory]
        [InlineData(ToolType.ASP, "avrdude: error: could not find USB device with vid=0x16c0 pid=0x5dc", nameof(Lang.NoProgrammerConnected))]
        [InlineData(ToolType.ASP, "avrdude: error: program enable: target doesn't answer. 1", nameof(Lang.NoBoardConnected))]
        [InlineData(ToolType.ASP, "avrdude: Expected signature for ATmega128 is 1E 97 02", nameof(Lang.WrongBoardConnected))]
        [InlineData(ToolType.ASP, "avrdude: stk500_recv(): programmer is not responding", nameof(Lang.UnknownError))]
        [InlineData(ToolType.AVR, "[ERROR] Could not find tool 'atmelice'", nameof(Lang.NoProgrammerConnected))]
        [InlineData(ToolType.AVR, "[ERROR] Make sure that you specify the correct arguments for your device", nameof(Lang.NoBoardConnected))]
        [InlineData(ToolType.AVR, "[ERROR] Unexpected signature 0x1e9702", nameof(Lang.WrongBoardConnected))]
        [InlineData(ToolType.SWD, "Unable to connect to ST-LINK!", null)]
        public void AFailedToolRunIsReadIntoOneMessageAndStopsTheJob(ToolType type, string stderr, string message)
        {
            Tool(stderr: stderr, exit: 3);
            ProgrammerTool tool = type == ToolType.ASP ? new AspProgrammer() : type == ToolType.AVR ? (ProgrammerTool)new AvrProgrammer { Name = "atmelice" } : new SwdProgrammer { Title = "066DFF" };
            tool.Program(Job("fw.hex"));

            // For the null row the expected text is built as UnknownError + ": 3", the exit code
            // the script reported.
            var expected = message == null ? Lang.UnknownError + ": 3" : (string)typeof(Lang).GetProperty(message).GetValue(null);
            Assert.Equal((ProgrammerMessageType.Error, expected), log.Last());
            // Exactly one tool run is logged: the first failure ends the job.
            Assert.Single(Runs(type == ToolType.ASP ? AspProgrammer.AvrdudePath : type == ToolType.AVR ? AvrProgrammer.AtprogramPath : SwdProgrammer.StlinkcliPath));
        }

        /// <summary>
        /// ProgrammerService's constructor starts a WMI device watcher, which Mono does not have;
        /// the tool lists are read with the service's log alone.
        /// </summary>
        ProgrammerService Service()
        {
            // GetUninitializedObject allocates the service without running any constructor, so its
            // fields stay default until set here.
            var service = (ProgrammerService)FormatterServices.GetUninitializedObject(typeof(ProgrammerService));
            service.OnPublishLog = (t, m) => log.Add((t, m));
            service.Tools = new List<ProgrammerTool>();
            return service;
        }

        [Fact]
        public void ConnectedToolsAreReadFromEachToolsListing()
        {
            var service = Service();
            // The listing has one tool per line as id and serial; the simulator line is left out
            // and ids are upper-cased into Name.
            Tool("atmelice    J41800012345\r\nsimulator   Simulator\r\navrispmk2   000200012345");
            var avr = AvrProgrammer.GetConnectedTools(service);
            Assert.Equal(new[] { "ATMELICE J41800012345", "AVRISPMK2 000200012345" }, avr.Select(t => t.Name + " " + t.Title));
            // Listing the AVR tools is a single run with the argument "list".
            Assert.Equal("list", Runs(AvrProgrammer.AtprogramPath).Single());

            // The ASP listing is read from stderr: the product line becomes Name, the vendor text
            // becomes Title, and Type is ASP.
            Tool(stderr: "avrdude: seen device from vendor ->www.fischl.de<-\navrdude: seen product ->USBasp<-");
            var asp = AspProgrammer.GetConnectedTools(service).Single();
            Assert.Equal(("USBasp", "www.fischl.de", ToolType.ASP), (asp.Name, asp.Title, asp.Type));

            // Each SN line starts a tool, and the FW line after it, V2… or V3…, gives the "ST-Link
            // V2" or "ST-Link V3" name.
            Tool("ST-LINK SN: 066DFF485750\r\nST-LINK FW: V2J37S7\r\nST-LINK SN: 0670FF49\r\nST-LINK FW: V3J7M2");
            var swd = SwdProgrammer.GetConnectedTools(service);
            Assert.Equal(new[] { "ST-Link V2 066DFF485750", "ST-Link V3 0670FF49" }, swd.Select(t => t.Name + " " + t.Title));

            // With no tool answering, none is listed.
            Tool();
            Assert.Empty(AspProgrammer.GetConnectedTools(service));
        }

        [Fact]
        public void TheUsbToolComesAndGoesWithTheConnectionOfADeviceTheFirmwareIsFor()
        {
            // The service is registered before DeviceConnection is resolved, so the connection
            // gets this instance with its one-tool list.
            var c = TestContainer.Create();
            var service = Service();
            service.Tools = new List<ProgrammerTool> { new AspProgrammer { Name = "USBasp" } };
            c.RegisterInstance(service);
            var connection = c.Resolve<DeviceConnection>();
            // The device is built by hand with an empty date parser; version 2.5.1 and model
            // ZEEN_800 are what the firmware's patterns must match.
            connection.Device = new ZEXN800Device(new DateTimeParser(new string[0], new string[0])) { SoftwareVersion = new Version(2, 5, 1) };
            connection.Device.DeviceType.DeviceModel = DeviceModel.ZEEN_800;
            // DeviceBrand is set by reflection to the brand the firmware names.
            typeof(DeviceConnection).GetProperty("DeviceBrand").SetValue(connection, DeviceBrand.ZEXN800);

            // As ProgrammerPage hands on its selected firmware.
            UsbProgrammer.SelectedFirmware = new AVRSettings { ApplicableTo = new List<CompatibleDevice> { new CompatibleDevice { DeviceBrand = DeviceBrand.ZEXN800, DeviceModelPattern = "ZEEN_800", VersionPattern = @"^2\.5\." } } };
            // The firmware applies to ZEXN800, model ZEEN_800, versions matching ^2\.5\.; before
            // connecting only the USBasp tool is listed.
            Assert.Equal(new[] { "USBasp" }, service.Tools.Select(t => t.Name));
            connection.Connected = true;
            // Connecting a matching device appends a tool named USB after the existing ones;
            // disconnecting removes it again.
            Assert.Equal(new[] { "USBasp", "USB" }, service.Tools.Select(t => t.Name));
            connection.Connected = false;
            Assert.Equal(new[] { "USBasp" }, service.Tools.Select(t => t.Name));
        }

        #endregion

        #region Texts

        /// <summary>Two languages, a Polish letter mapped to LCD code 1, one glyph for it.</summary>
        static TextsResource Texts()
        {
            // ID 7 is added before ID 5 and has no PL text; the first texts test shows the send
            // sorting by ID and leaving the missing translation out.
            var texts = new TextsResource { Languages = { "PL", "EN" } };
            var first = new LangItem { ID = 7 };
            first["EN"] = "é";
            var second = new LangItem { ID = 5 };
            second["PL"] = "ał";
            second["EN"] = "a";
            texts.Texts.Add(first);
            texts.Texts.Add(second);
            // Only 'ł' gets an LCD code (1); 'é' has none.
            texts.LCDConversions.Add(new LCDConvItem { UnicodeChar = 'ł', LCD = 1 });
            texts.CharsMaps.Add(new CharsMap { Lang = "PL" });
            texts.CharsMaps.Add(new CharsMap { Lang = "EN" });
            // Row 0: cells 1,0,0,0,1; row 1: all five cells.
            foreach (var i in new[] { 0, 4, 5, 6, 7, 8, 9 })
                texts.CharsMaps[0].Data[0].Data[i] = true;
            return texts;
        }

        [Fact]
        public void TextsSavedAsXmlAndOpenedAgainAreSentToAZexnV4AsTranslationsMappingsAndGlyphs()
        {
            // As TekstyPage saves and opens an .xml file.
            var file = new MemoryStream();
            // Going through XmlSerializer first checks that the resource survives the .xml save
            // and open before it is sent.
            new XmlSerializer(typeof(TextsResource)).Serialize(file, Texts());
            file.Position = 0;
            var texts = (TextsResource)new XmlSerializer(typeof(TextsResource)).Deserialize(file);

            // The peer records each request the device makes as JSON, with its endpoint and body.
            var welder = new ZEXNv4Tests.DevicePeer();
            var device = ZEXNv4Tests.Start(TestContainer.Create(), welder);
            var progress = new List<int>();

            // As TekstyPage.Send.
            ((IProgressAction)device).ProgressAction = progress.Add;
            ((ITextDevice)device).TextsResource = texts;
            // WriteTexts makes five requests: format, one translation per language, the LCD
            // mappings and the glyph maps.
            device.Execute(DeviceAction.WriteTexts);

            Assert.Equal(new[] { "FormatMemory", "AddTranslation", "AddTranslation", "SetLcdUnicodeMappings", "LangCharsDefinition" },
                welder.Requests.Select(r => (string)r["request"]["endpoint"]));
            var pl = welder.Requests[1]["body"];
            // PL gets index 0, following the order of Languages.
            Assert.Equal((0, "PL"), ((int)pl["Language"]["Index"], (string)pl["Language"]["Name"]));
            // Texts go in ID order; a text with no translation goes without one.
            Assert.Equal("[{\"I\":5,\"T\":\"ał\"},{\"I\":7}]", pl["Texts"].ToString(Newtonsoft.Json.Formatting.None));
            // In the EN request ID 7 is the second text, carrying 'é'.
            Assert.Equal("é", (string)welder.Requests[2]["body"]["Texts"][1]["T"]);
            var mapping = welder.Requests[3]["body"]["LCDConversions"].Single();
            // 0x142 is the code point of 'ł', mapped to LCD code 1.
            Assert.Equal((0x142, 1), ((int)mapping["Unicode"], (int)mapping["LCD"]));
            var glyph = welder.Requests[4]["body"]["D"][0]["D"][0];
            Assert.Equal(1, (int)glyph["I"]);
            // The progress callback reports 0, then four equal steps up to 100.
            Assert.Equal(new[] { 0x1F11, 0 }, glyph["D"].Select(d => (int)d));
            Assert.Equal(new[] { 0, 25, 50, 75, 100 }, progress);
        }

        [Fact]
        public void AZexn800IsSentOneTextImageAndNothingWhenItIsTooLarge()
        {
            TestContainer.Create();
            var device = new ZEXN800Device(new DateTimeParser(new string[0], new string[0])) { TextsResource = Texts() };
            // ConvertTexts is private; it builds the text image into the private _memoryStream
            // field, which is read back for comparison.
            typeof(ZEXN800Device).GetMethod("ConvertTexts", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(device, null);
            var image = ((MemoryStream)typeof(ZEXN800Device).GetField("_memoryStream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device)).ToArray();

            // For the first text (ID 7) the lengths are 0 for PL and 1 for EN, with 'é' sent as
            // '?'. For ID 5 they are 2 and 1, with 'ł' sent as its LCD code 1.
            Assert.Equal(new byte[]
            {
                2, 2, 0,
                7, 0, 3, 0, 5, 0, 5, 0,
                // Lengths per language, then the characters: unmapped above 127 becomes '?'.
                0, 1, (byte)'?',
                2, 1, (byte)'a', 1, (byte)'a',
                1, 0, 0x42, 0x01, 1,
            }, image);

            // A hundred extra PL texts of 250 characters each make the image too large; WriteTexts
            // then sets TextsErrorMessage and nothing is sent.
            var large = Texts();
            large.Texts.AddRange(Enumerable.Range(10, 100).Select(i => new LangItem { ID = i, Translations = { new LangText { Lang = "PL", Text = new string('x', 250) } } }));
            device.TextsResource = large;
            device.WriteTexts();
            Assert.Equal("Ilość języków poza zakresem!", device.TextsErrorMessage);
        }

        #endregion

        #region Roles

        /// <summary>
        /// The cached template's access filter names Vendor ZEEN and Service. The last column is
        /// the role list after setup, which gains Service Boosted or Service Blocked in the two
        /// Vendor rows.
        /// </summary>
        [Theory]
        [InlineData("Vendor, Vendor ZEEN, Vendor Advanced Parameters", true, "Vendor, Vendor ZEEN, Vendor Advanced Parameters, Service Boosted")]
        [InlineData("Vendor, Vendor Advanced Parameters", false, "Vendor, Vendor Advanced Parameters, Service Blocked")]
        [InlineData("Service", true, "Service")]
        [InlineData("Client, Vendor ZEEN", false, "Client, Vendor ZEEN")]
        public void AModelsTemplatesOpenOnlyToTheRolesItsAccessFilterNames(string roles, bool open, string rolesAfter)
        {
            var c = TestContainer.Create();
            var access = c.Resolve<AccessControl>();
            access.UserData.Roles = roles;
            // Built without its constructor, which asks the back end: files come from the cache.
            c.RegisterInstance((RemoteFunctions)FormatterServices.GetUninitializedObject(typeof(RemoteFunctions)));
            var cache = App.LocalApplicationDataDirectory + "/cache/configtemplates.json";
            // A non-service user's LoadData (the stored-ticket test) removes the cache folder.
            Directory.CreateDirectory(Path.GetDirectoryName(cache));
            // One model entry with an access filter and two templates, Standard and Cold.
            File.WriteAllText(cache, "{'ZEEN-800 PLUS':{'Settings:AccessFilter':['Vendor ZEEN','Service'],'Standard':{},'Cold':{}}}");
            // DeviceConfigTemplates reads the cache when built; deleting the file right after
            // leaves the test working only from what was read.
            var templates = new DeviceConfigTemplates();
            File.Delete(cache);

            // The template list is checked only after the device's model is set and the device is
            // marked initialized.
            var device = c.Start(DeviceBrand.ZEXNv4);
            device.DeviceType.DeviceModel = DeviceModel.ZEEN_800;
            device.Initialized = true;

            // Open rows list both templates in file order; closed rows list none.
            Assert.Equal(open ? new[] { "Standard", "Cold" } : new string[0], templates.TemplateList);
            Assert.Equal(rolesAfter, access.UserData.Roles);
        }

        #endregion
    }
}
