/*
 * Round-trips ZEXN800 and ZEXN4000 weld files through their device modules. Nzg writes a synthetic
 * .nzg in the welder's BinarySerializer layout, and Open reads its settings struct only to pick
 * the brand, then starts that module in a container. The device then loads the welds itself or
 * through ZgrzewyFileTools. Tests save the loaded device to a new file, open it again and compare
 * the saved bytes, the settings and the weld rows the pages show. A last test builds a damaged
 * .bin dump from serialized weld records and junk bytes and checks that LoadWelds salvages the
 * intact ones.
 */
using System;
using System.IO;
using System.Linq;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using Microsoft.Practices.Unity;
using Xunit;
using Z800 = LanvaVo.Device.ZEXN800Device;
using Z4000 = LanvaVo.Device.ZEXN4000Device;

namespace LanvaVo.Tests
{
    /// <summary>
    /// ZEXN800 and ZEXN4000 jobs through the program's own code, up to the serial cable: weld
    /// files (.nzg) opened the way MainWindow.OpenFile does, saved again, memory dumps salvaged.
    /// </summary>
    public class ZexnTests
    {
        /// <summary>
        /// One fixed base moment for every date written, so saved files repeat byte for byte; each
        /// weld is offset from it by its number in days.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 3, 4, 10, 20, 30);

        /// <summary>
        /// As MainWindow.OpenFile: the brand's module started, the file handed on as PublishFileOpen
        /// does. (ZgrzewyFileTools.SetFileName itself cannot run under Mono: its Dispatcher.Invoke(Action)
        /// overload is missing there.)
        /// </summary>
        static T Open<T>(IUnityContainer c, string path) where T : DeviceBase
        {
            // The file is parsed once up front only to find the brand.
            SerializableStruct data;
            using (var fs = File.OpenRead(path))
                data = BinarySerializer.Deserialize(fs);
            // The brand is the byte at id 8 in struct 1 of the top struct, where Nzg writes it; it
            // chooses the module to start, and the cast to T fails if the brand does not match the
            // requested device type.
            var dev = (T)c.Start((DeviceBrand)data.GetData<SerializableStruct>(1).GetData<byte>(8));
            // A device that can load welds is given the path and the parsed data directly;
            // otherwise the parsed data goes to the handler the module hooked on ZgrzewyFileTools.
            if (dev.CanExecute(DeviceAction.LoadWelds))
                LoadWelds(dev, path, data);
            else
                c.Resolve<ZgrzewyFileTools>().FileOpened(data);
            return dev;
        }

        static void LoadWelds(DeviceBase dev, string path, object data)
        {
            // LoadWelds reads both FileName and FileData, so both are set before the action; the
            // dump test passes the path itself as FileData.
            dev.WeldsFile.FileName = path;
            dev.WeldsFile.FileData = data;
            dev.Execute(DeviceAction.LoadWelds);
        }

        static string Save(Action<string> save)
        {
            // A fresh temp name per call, so no two tests or saves share a file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nzg");
            save(path);
            return path;
        }

        /// <summary>A weld file as the welder's memory gives it: settings, owner, set, welds.</summary>
        static string Nzg(DeviceBrand brand, Version ver, Action<BinarySerializer> set, Action<BinarySerializer> welds)
        {
            // Layout: a top struct 1 holding struct 1 (version and brand), struct 2 (owner
            // strings), struct 3 (the settings set, ending with the brand-specific fields from
            // set) and struct 4 (the welds), with each WriteBeginStruct closed by a WriteEndData.
            return Save(path =>
            {
                using (var fs = File.Create(path))
                {
                    // UseDelays is switched off for this file stream.
                    var s = new BinarySerializer(fs) { UseDelays = false };
                    s.WriteBeginStruct(1);
                    s.WriteBeginStruct(1);
                    // Only Major, Minor and Build are written as bytes, so a Revision part of the
                    // version is dropped.
                    s.WriteDataU8Array(5, new[] { (byte)ver.Major, (byte)ver.Minor, (byte)ver.Build });
                    s.WriteDataU8(1, 2);
                    s.WriteDataU8(3, 7);
                    // The brand byte that Open later reads to choose the module.
                    s.WriteDataU8(8, (byte)brand);
                    s.WriteEndData();
                    s.WriteBeginStruct(2);
                    // Owner strings at ids 1 to 3, read back as Name1, Name2 and Address1.
                    s.WriteDataStringUNICODE(1, "Zakład Wod-Kan");
                    s.WriteDataStringUNICODE(2, "Oddział 2");
                    s.WriteDataStringUNICODE(3, "ul. Prosta 1");
                    s.WriteEndData();
                    s.WriteBeginStruct(3);
                    // The model name string differs by brand, and DeviceType.DeviceModel is read
                    // back from it.
                    s.WriteDataStringACSII(1, brand == DeviceBrand.ZEXN800 ? DeviceModel.ZEEN_800.GetDescription() : DeviceModel.ZEEN_4000.GetDescription());
                    s.WriteDataU16(2, 1234);
                    // Three dates at ids 3, 4 and 5: the base moment, one year later and two years
                    // earlier.
                    Day.Serialize(s, 3);
                    Day.AddYears(1).Serialize(s, 4);
                    Day.AddYears(-2).Serialize(s, 5);
                    s.WriteDataS8(6, -2);
                    s.WriteDataS8(7, 3);
                    s.WriteDataU16(8, 500);
                    s.WriteDataU8(9, 1);
                    s.WriteDataBool(10, true);
                    s.WriteDataBool(11, true);
                    s.WriteDataBool(12, false);
                    s.WriteDataS8(16, 4);
                    s.WriteDataBool(17, true);
                    s.WriteDataStringACSII(18, "{NF}/{RP:2}");
                    s.WriteDataBool(19, true);
                    s.WriteDataU8(21, 45);
                    s.WriteDataU8(22, 35);
                    s.WriteDataU8(24, 47);
                    set(s);
                    s.WriteEndData();
                    s.WriteBeginStruct(4);
                    // Welds are written into struct 4, each under id 1 by the welds callback.
                    welds(s);
                    s.WriteEndData();
                    s.WriteEndData();
                }
            });
        }

        /// <summary>
        /// Writes a working-modes struct under the given id: a nested struct 1 of four mode flags,
        /// then flags 2 to 6, then whatever the caller adds.
        /// </summary>
        static void Modes(BinarySerializer s, byte id, Action<BinarySerializer> more)
        {
            s.WriteBeginStruct(id);
            s.WriteBeginStruct(1);
            s.WriteDataBool(1, true);
            s.WriteDataBool(2, false);
            s.WriteDataBool(3, true);
            s.WriteDataBool(4, false);
            s.WriteEndData();
            // Even ids get true, so 2, 4 and 6 are set and 3 and 5 cleared.
            for (byte i = 2; i <= 6; i++)
                s.WriteDataBool(i, i % 2 == 0);
            more(s);
            s.WriteEndData();
        }

        /// <summary>
        /// A ZEXN800 file with version 1.0.40: a limits struct 23, the GPS byte at 25, a flag at
        /// 26, and the modes struct 29 carrying the power-source and aligner message flags at 26
        /// and 27; each number becomes one weld.
        /// </summary>
        static string Nzg800(byte gps, bool powerSourceMessage, bool alignerMessage, params int[] numbers)
        {
            return Nzg(DeviceBrand.ZEXN800, new Version(1, 0, 40), s =>
            {
                s.WriteBeginStruct(23);
                s.WriteDataDouble(1, 0.5);
                s.WriteDataDouble(2, 1.5);
                s.WriteDataU8(3, 8);
                s.WriteDataU8(4, 48);
                s.WriteDataU8(5, 20);
                s.WriteEndData();
                s.WriteDataU8(25, gps);
                s.WriteDataBool(26, true);
                Modes(s, 29, m =>
                {
                    m.WriteDataBool(26, powerSourceMessage);
                    m.WriteDataBool(27, alignerMessage);
                });
            }, s =>
            {
                foreach (var n in numbers)
                    Weld800(n).Serialize(s, 1);
            });
        }

        /// <summary>
        /// Welds vary by number: operator code OP plus n mod 2 and site code B plus n mod 3, so
        /// welds 1, 2, 3 give OP1, OP0, OP1 and B1, B2, B0; weld 1 has no second diameter and
        /// manual entry, the others 90 and barcode/scanner entry.
        /// </summary>
        static Z800.Zgrzew Weld800(int n) => new Z800.Zgrzew
        {
            Numer = n,
            NumerGlobalny = 100 + n,
            DataWykonania = Day.AddDays(n),
            Kalibracja = true,
            Ocena = new Z800.OcenaZgrzewu { Status = Z800.StatusGlowny.OK, Info = Z800.StatusPomocniczy.OK },
            Operator = new WelderOperator { Code = "OP" + n % 2, Name = "" },
            Budowa = new ConstructionSite { Code = "B" + n % 3, Name = "" },
            Parametry = new Z800.ParametryZgrzewania
            {
                Ksztaltka = new RodzajKsztaltki(RodzajKsztaltki.KOLANO), ProducentKod = "PL", SrednicaI = 110, SrednicaII = (ushort)(n == 1 ? 0 : 90),
                CzasGrzania = TimeSpan.FromSeconds(95), CzasStudzenia = TimeSpan.FromMinutes(12), MaterialNazwa = "PE100", Norma = "ISO",
                Wprowadzanie = n == 1 ? Z800.TypWprowadzania.Manualnie : Z800.TypWprowadzania.Barkod_Skaner
            },
            ParametryWyk = new Z800.ParametryZgrzewaniaWyk { NapiecieZgrzewania = 39.54, PradZgrzewania = 5.26, CzasGrzania = TimeSpan.FromSeconds(95), CzasStudzenia = TimeSpan.FromSeconds(765), NapiecieSieci = 230 },
            KodyTraceability = new TraceabilityCodes(),
            InfoTekst = "",
            Lokalizacja = new Location(),
            Zasilanie = Z800.SupplyType.Generator
        };

        [Fact]
        public void Zexn800_WeldFile_SavedAndOpenedAgain_Unchanged()
        {
            var c = TestContainer.Create();
            // Three welds are opened, saved, and opened again in the same container.
            var first = Open<Z800>(c, Nzg800(2, true, false, 1, 2, 3));
            var saved = Save(first.SaveToFile);
            var again = Open<Z800>(c, saved);

            Assert.NotSame(first, again);
            // Saving the reopened device has to reproduce the saved file byte for byte.
            Assert.Equal(File.ReadAllBytes(saved), File.ReadAllBytes(Save(again.SaveToFile)));
            Assert.Equal(new[] { "Zakład Wod-Kan", "Oddział 2", "ul. Prosta 1" }, new[] { again.WelderOwner.Name1, again.WelderOwner.Name2, again.WelderOwner.Address1 });
            // Lists keep first-seen order and drop repeats: OP1, OP0, OP1 become OP1, OP0, while
            // B1, B2, B0 stay as written.
            Assert.Equal(new[] { "OP1", "OP0" }, again.WelderOperatorList.Select(o => o.Code));
            Assert.Equal(new[] { "B1", "B2", "B0" }, again.ConstructionSiteList.Select(b => b.Code));
            Assert.Equal(DeviceModel.ZEEN_800, again.DeviceType.DeviceModel);
            Assert.Equal(1234, again.SerialNumber.Number);
            Assert.Equal(3.5, again.Cables.Length);
            // The maximum voltage 48 comes from the limits struct 23 that Nzg800 writes.
            Assert.Equal((byte)48, again.WeldingPowerLimits.MaxVoltage);
            Assert.True(again.VerifyWeldFitting.PowerSourceMessage);
            Assert.False(again.VerifyWeldFitting.AlignerMessage);

            // Zexn800WeldParser: the rows the weld pages show.
            var welds = again.WeldList.Cast<dynamic>().ToList();
            Assert.Equal(new[] { 1, 2, 3 }, welds.Select(w => (int)w.Number));
            // Dn is "110" alone when the second diameter is 0 and "110/90" otherwise; SetupMethod
            // is "M" for manual entry and "A" for barcode/scanner.
            Assert.Equal(new[] { "110", "110/90" }, welds.Take(2).Select(w => (string)w.Dn));
            Assert.Equal(new[] { "M", "A" }, welds.Take(2).Select(w => (string)w.SetupMethod));
            Assert.Equal(TimeSpan.FromMinutes(12), (TimeSpan)welds[0].CoolingTime);
            // The stored 39.54 V shows as 39.5.
            Assert.Equal(39.5, (double)welds[0].WeldingVoltage);
            Assert.Equal("Generator", (string)welds[0].InputPowerSource);
        }

        /// <summary>Each flag of the set is read back under its own id, as it was written.</summary>
        [Theory]
        [InlineData(0, false, true)]
        [InlineData(1, true, false)]
        [InlineData(2, false, false)]
        public void Zexn800_Set_FlagsKeepTheirIds(byte gps, bool powerSourceMessage, bool alignerMessage)
        {
            var c = TestContainer.Create();
            var dev = Open<Z800>(c, Nzg800(gps, powerSourceMessage, alignerMessage, 1));
            var saved = Save(dev.SaveToFile);
            // The saved file is read raw: struct 3 is the set, and its struct 29 the working
            // modes.
            SerializableStruct set, working;
            using (var fs = File.OpenRead(saved))
                set = BinarySerializer.Deserialize(fs).GetData<SerializableStruct>(3);
            working = set.GetData<SerializableStruct>(29);

            Assert.Equal(gps, set.GetData<byte>(25));
            Assert.Equal(powerSourceMessage, working.GetData<bool>(26));
            Assert.Equal(alignerMessage, working.GetData<bool>(27));
            // Saving must write id 26 only once inside the modes struct, even though the set also
            // has a flag of that id outside it.
            Assert.Equal(1, working.Data.Count(d => d.Header.ID == 26));
            // RecordWelding.Location is on only for GPS byte 2; 0 and 1 leave it off.
            Assert.Equal(gps == 2, dev.RecordWelding.Location);
        }

        /// <summary>
        /// A ZEXN4000 file with version 2.2.7: extra fields at 14, 15 and 23, a limits struct 25,
        /// flags at 28 and 29, the modes struct 30 with seven more flags, and a byte at 31.
        /// </summary>
        static string Nzg4000(params Z4000.Zgrzew[] welds)
        {
            return Nzg(DeviceBrand.ZEXN4000, new Version(2, 2, 7), s =>
            {
                s.WriteDataU16(14, 11);
                s.WriteDataU16(15, 22);
                s.WriteDataU8(23, 1);
                s.WriteBeginStruct(25);
                s.WriteDataU8(1, 8);
                s.WriteDataU8(2, 48);
                s.WriteDataU8(3, 100);
                s.WriteEndData();
                s.WriteDataU8(26, 2);
                s.WriteDataBool(28, true);
                s.WriteDataBool(29, false);
                Modes(s, 30, m =>
                {
                    // Flags for ids 7 to 13, read back in order as operator badge, site badge,
                    // info text, output energy, scrape message, power-source message and aligner
                    // message.
                    var flags = new[] { true, false, true, true, false, true, false };
                    for (byte i = 7; i <= 13; i++)
                        m.WriteDataBool(i, flags[i - 7]);
                });
                s.WriteDataU8(31, 2);
            }, s =>
            {
                foreach (var w in welds)
                    w.Serialize(s, 1);
            });
        }

        /// <summary>
        /// A weld with errors gets a null rating so the parser must fall back to its error list;
        /// names vary by n just as codes do.
        /// </summary>
        static Z4000.Zgrzew Weld4000(int n, params WeldError[] errors) => new Z4000.Zgrzew
        {
            Numer = n,
            NumerGlobalny = 200 + n,
            Srodowisko = new OutdoorConditions { Wiatr = true },
            DataWykonania = Day.AddDays(n),
            Kalibracja = true,
            Ocena = errors.Length == 0 ? new Z4000.OcenaZgrzewu() : null,
            Operator = new WelderOperator { Code = "OP" + n % 2, Name = "Spawacz " + n % 2 },
            Budowa = new ConstructionSite { Code = "B" + n % 3, Name = "Budowa " + n % 3 },
            Parametry = new Z4000.ParametryZgrzewania
            {
                Ksztaltka = new RodzajKsztaltki(RodzajKsztaltki.MUFA), ProducentKod = "PL", SrednicaI = 160, SrednicaII = 0,
                CzasGrzania = TimeSpan.FromSeconds(80), CzasStudzenia = TimeSpan.FromMinutes(20), OporKsztaltki = 1.5, MaterialNazwa = "PE100", Norma = "ISO"
            },
            ParametryWyk = new Z4000.ParametryZgrzewaniaWyk { NapiecieZgrzewania = 40, PradZgrzewania = 4, CzasGrzania = TimeSpan.FromSeconds(80), Energy = 12.5 },
            KodyTraceability = new TraceabilityCodes(),
            InfoTekst = "opis " + n,
            Lokalizacja = new Location(),
            Errors = errors.ToList()
        };

        [Fact]
        public void Zexn4000_WeldFile_SavedAndOpenedAgain_Unchanged()
        {
            var c = TestContainer.Create();
            // Two errors at the default level, given only to weld 2.
            var error = new[] { new WeldError { Stage = (ProcessStage)3, Error = (ProcessError)12 }, new WeldError { Stage = (ProcessStage)4, Error = (ProcessError)7 } };
            // Weld 2 sits between two welds without errors, so the check also shows errors stay on
            // their own weld.
            var first = Open<Z4000>(c, Nzg4000(Weld4000(1), Weld4000(2, error), Weld4000(3)));
            var saved = Save(first.SaveToFile);
            var again = Open<Z4000>(c, saved);

            Assert.NotSame(first, again);
            // A second save of the reopened device must match the first save byte for byte.
            Assert.Equal(File.ReadAllBytes(saved), File.ReadAllBytes(Save(again.SaveToFile)));
            Assert.Equal("Oddział 2", again.WelderOwner.Name2);
            Assert.Equal(new[] { "Spawacz 1", "Spawacz 0" }, again.WelderOperatorList.Select(o => o.Name));
            Assert.Equal(new[] { "Budowa 1", "Budowa 2", "Budowa 0" }, again.ConstructionSiteList.Select(b => b.Name));
            Assert.Equal(DeviceModel.ZEEN_4000, again.DeviceType.DeviceModel);
            Assert.True(again.VerifyWeldFitting.ForcedVerifyWeldFitting);
            // The seven flags written at ids 7 to 13 come back in the same order.
            Assert.Equal(new bool?[] { true, false, true, true, false, true, false }, new bool?[] { again.WelderOperatorList.OperatorBadge, again.ConstructionSiteList.ConstructionSiteBadge,
                again.RecordWelding.InfoText, again.RecordWelding.OutputEnergy, again.VerifyWeldFitting.PipeScrapeMessage, again.VerifyWeldFitting.PowerSourceMessage, again.VerifyWeldFitting.AlignerMessage });

            // Zexn4000WeldParser: a weld without rating shows its last ERROR-level entry.
            var welds = again.WeldList.Cast<dynamic>().ToList();
            Assert.Equal(new[] { 1, 2, 3 }, welds.Select(w => (int)w.Number));
            Assert.Equal(new[] { false, true, false }, welds.Select(w => (bool)w._HasError));
            // ErrorCode 4 is the stage of the last entry, while the text lists both entries as
            // stage|error pairs joined by a comma.
            Assert.Equal(4, (int)welds[1].ErrorCode);
            Assert.Equal("3|12, 4|7", welds[1].ErrorCodeText.ToString());
            Assert.Equal("opis 2", (string)welds[1].WeldDescription);
            // Output energy 12.5 comes from the weld's Energy and is read as a nullable double.
            Assert.Equal(12.5, (double?)welds[1].OutputEnergy);
        }

        /// <summary>
        /// A damaged memory dump (.bin, handed on by its path): weld records found by their struct
        /// marker, junk and a cut-off record skipped.
        /// </summary>
        [Fact]
        public void Zexn4000_DamagedMemoryDump_IntactWeldsSalvaged()
        {
            // Dump layout: five junk bytes, weld 2, three junk bytes, weld 1, then only the first
            // 40 bytes of weld 3.
            var dump = new MemoryStream();
            void Weld(int n, int cut = 0)
            {
                var m = new MemoryStream();
                // Each weld is serialized on its own under id 0, so its bytes form one complete
                // record.
                Weld4000(n).Serialize(new BinarySerializer(m) { UseDelays = false }, 0);
                // A positive cut keeps only that many leading bytes, so the record is left
                // incomplete.
                dump.Write(m.ToArray(), 0, cut > 0 ? cut : (int)m.Length);
            }
            dump.Write(new byte[] { 0x13, 0x08, 0x00, 0x00, 0x07 }, 0, 5);
            Weld(2);
            dump.Write(new byte[] { 0xAA, 0x55, 0x00 }, 0, 3);
            Weld(1);
            Weld(3, cut: 40);
            var bin = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            File.WriteAllBytes(bin, dump.ToArray());

            // The device is started directly from the brand, without parsing the dump first.
            var dev = (Z4000)TestContainer.Create().Start(DeviceBrand.ZEXN4000);
            // The path serves both as FileName and as FileData, so the device reads the dump from
            // disk.
            LoadWelds(dev, bin, bin);

            // Weld 2 comes before weld 1 in the dump, yet the list reads 1, 2, so salvaged welds
            // come out in ascending order, not dump order; the cut weld 3 is absent.
            Assert.Equal(new[] { 1, 2 }, dev.WeldList.Cast<dynamic>().Select(w => (int)w.Number));
            // Status holds the fixed text the device sets after a salvage.
            Assert.Equal("Odzyskano dane", dev.Status);
        }
    }
}
