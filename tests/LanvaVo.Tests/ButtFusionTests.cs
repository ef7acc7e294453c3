using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using Microsoft.Practices.Unity;
using Xunit;

namespace LanvaVo.Tests
{
    /// <summary>
    /// Butt-fusion welders (RZEN2000, UHEN25, ZHSN on DoczolowaDevice) and ZERN800 through their own
    /// code, up to the serial cable: .nzg weld files opened and saved again, a damaged file salvaged,
    /// the ZERN800 settings set as the cable carries it.
    /// </summary>
    public class ButtFusionTests
    {
        static readonly DateTime Day = new DateTime(2026, 3, 4, 10, 20, 0);

        /// <summary>
        /// The busy overlays are WPF controls Mono lacks; the file jobs never show them.
        /// </summary>
        static T Start<T>(DeviceBrand brand) where T : DeviceBase
        {
            var c = TestContainer.Create();
            c.RegisterInstance<BusyService>(null);
            return (T)c.Start(brand);
        }

        /// <summary>As ZgrzewyFileTools.SetFileName and PublishFileOpen do for a device that loads welds.</summary>
        internal static DoczolowaDevice Open(DeviceBrand brand, string path)
        {
            var dev = Start<DoczolowaDevice>(brand);
            Assert.True(dev.CanExecute(DeviceAction.LoadWelds));
            dev.WeldsFile.FileName = path;
            using (var fs = File.OpenRead(path))
                dev.WeldsFile.FileData = BinarySerializer.Deserialize(fs);
            dev.Execute(DeviceAction.LoadWelds);
            return dev;
        }

        internal static Zgrzew Weld(int number)
        {
            return new Zgrzew
            {
                Numer = number,
                NumerGlobalny = 100 + number,
                TempOtoczenia = -5,
                Srodowisko = new OutdoorConditions { Slonce = true, Namiot = true },
                DataWykonania = Day.AddHours(number),
                MaterialNazwa = "PE100",
                Norma = "DVS2207",
                Kalibracja = true,
                Ocena = number == 2 ? (byte)0x12 : (byte)0,
                Operator = new WelderOperator { Code = "OP" + number, Name = "Jan " + number },
                Budowa = new ConstructionSite { Code = "B1", Name = "Rondo" },
                Parametry = new ParametryZgrzewania { Dn = 110, DnII = (ushort)(number == 1 ? 125 : 0), e = 10, SDR = 11, TempPlyty = 220, Kat = 45, t5 = TimeSpan.FromMinutes(9) },
                ParametryWyk = new ParametryZgrzewaniaWyk { B = 1.5f, Pf = 2.5f, t1 = TimeSpan.FromSeconds(30), t5 = TimeSpan.FromSeconds(540), TempPlytyMin = 218, TempPlytyMax = 224 },
                TypElementu = new TypProcesu { Rodzaj = RodzajElementu.Prosty },
                NazwaZestawu = "Kit 160",
                Lokalizacja = new Location(),
                RegisteredPresures = { new RegisterPresuresTime { TimeType = ProcessTimeType.T2, RegisterInterval = 5, Presures = { 1.5, 12.3 } } },
            };
        }

        /// <summary>A weld file as the welder writes it: settings, owner, kit, then the weld records.</summary>
        internal static string Nzg(DeviceBrand brand, params Zgrzew[] welds)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nzg");
            using (var fs = File.Create(path))
            {
                var s = new BinarySerializer(fs) { UseDelays = false };
                s.WriteBeginStruct(1);
                s.WriteBeginStruct(1);
                s.WriteDataU16(1, 1234);
                s.WriteDataU8(2, 24);
                s.WriteDataU8Array(3, new byte[] { 1, 0, 7 });
                s.WriteDataU8(4, 1);
                s.WriteDataBool(5, true);
                s.WriteDataU8(6, 40);
                s.WriteDataU8(8, (byte)brand);
                Day.Serialize(s, 9);
                s.WriteDataBool(10, true);
                s.WriteDataStringACSII(12, "{NF}/{RP:2}");
                Day.AddYears(1).Serialize(s, 20);
                s.WriteEndData();
                new Wlasciciel { Name1 = "Wod-Kan", Name2 = "Oddział 2", Address1 = "ul. Prosta 1" }.Serialize(s, 2);
                var kit = new Zestaw { Nazwa = "Kit 160", NumerFabryczny = "Z-77", Silownik = new Silownik { D = 40, d = 25 }, SrednicaMin = 40, SrednicaMax = 160, DataKalibracji = Day };
                kit.Katy.Clear();
                kit.Katy.Add(new Kat(33.75));
                kit.Podzespoly.Add(new Podzespol { Nazwa = "Frez" });
                kit.Serialize(s, 3, 0);
                s.WriteBeginStruct(4);
                foreach (var w in welds)
                {
                    // A record cut short after its number stands for a damaged one.
                    if (w == null)
                    {
                        s.WriteBeginStruct(0);
                        s.WriteDataU16(1, 3);
                        s.WriteEndData();
                    }
                    else
                        w.Serialize(s, 0);
                }
                s.WriteEndData();
                s.WriteEndData();
            }
            return path;
        }

        [Theory]
        [InlineData(DeviceBrand.RZEN2000, typeof(RZEN2000Device))]
        [InlineData(DeviceBrand.UHEN25, typeof(UHEN25Device))]
        [InlineData(DeviceBrand.ZHSN, typeof(ZHSNDevice))]
        public void NzgFile_OpensWithWeldsAndKit_AndSavesToAFileThatOpensTheSame(DeviceBrand brand, Type deviceType)
        {
            var dev = Open(brand, Nzg(brand, Weld(2), Weld(1)));

            Assert.IsType(deviceType, dev);
            Assert.True(dev.Initialized);
            Assert.Equal(brand, dev.DeviceType.DeviceBrand);
            Assert.Equal(1234, dev.SerialNumber.Number);
            Assert.Equal(2024, dev.SerialNumber.ManufactureYear);
            Assert.Equal(new Version(1, 0, 7), dev.SoftwareVersion);
            Assert.Equal("ul. Prosta 1", dev.WelderOwner.Address1);
            Assert.Equal(2, dev.RecordWelding.UsedSpace);
            Assert.Equal(new[] { "OP2", "OP1" }, dev.WelderOperatorList.Select(o => o.Code));
            Assert.Equal("Rondo", dev.ConstructionSiteList.Single().Name);

            var kit = (Zestaw)dev.WeldingKits.WeldingKitList.Single();
            Assert.Equal("Z-77", kit.NumerFabryczny);
            Assert.Equal(33.75, kit.Katy.Single().Value);

            // The file order is kept when every record parses.
            dynamic w = dev.WeldList[1];
            Assert.Equal(1, (int)w.Number);
            Assert.Equal("110/125", (string)w.Dn);
            Assert.Equal("10.0", ((string)w.En).Replace(',', '.'));
            Assert.Equal(Day.AddHours(1), (DateTime)w.Date);
            Assert.Equal("Jan 1", (string)w.Operator);
            Assert.Equal(TimeSpan.FromMinutes(9), (TimeSpan)w.T5);
            Assert.Equal(218, (int)w.HotplateMinTemp);
            Assert.True(((OutdoorConditions)w.OutdoorConditions).Namiot);
            Assert.Equal("+", (string)w.ErrorCodeText);
            w = dev.WeldList[0];
            Assert.Equal("110", (string)w.Dn);
            Assert.Equal(2, (int)w.ErrorCode);
            Assert.Equal("2|1", (string)w.ErrorCodeText);
            Assert.True((bool)w._HasError);

            // WeldsPage.SaveToFile_Click: a new file name, then SaveWelds.
            var saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + dev.WeldsFile.FileExt);
            dev.WeldsFile.FileName = saved;
            dev.Execute(DeviceAction.SaveWelds);

            var again = Open(brand, saved);
            Assert.Equal(new[] { 2, 1 }, again.WeldList.Cast<dynamic>().Select(x => (int)x.Number));
            Assert.Equal("110/125", (string)((dynamic)again.WeldList[1]).Dn);
            var registered = ((Zgrzew)((dynamic)again.WeldList[1])._Weld).RegisteredPresures.Single();
            Assert.Equal(ProcessTimeType.T2, registered.TimeType);
            Assert.Equal(5, registered.RegisterInterval);
            Assert.Equal(new[] { 1.5, 12.3 }, registered.Presures);
            Assert.Equal("Z-77", ((Zestaw)again.WeldingKits.WeldingKitList.Single()).NumerFabryczny);
            Assert.Equal("Wod-Kan", again.WelderOwner.Name1);
            Assert.Equal(1234, again.SerialNumber.Number);
        }

        /// <summary>
        /// A record that does not parse sends LoadWelds to scan the raw file for the record marker
        /// 0xFE000008 (a struct header with id 0 and its begin mark): the intact records are kept
        /// once each, in weld-number order.
        /// </summary>
        [Fact]
        public void DamagedNzgFile_IntactWeldsSalvagedOnceEachInNumberOrder()
        {
            var dev = Open(DeviceBrand.RZEN2000, Nzg(DeviceBrand.RZEN2000, Weld(2), null, Weld(1), Weld(2)));

            Assert.Equal(new[] { 1, 2 }, dev.WeldList.Cast<dynamic>().Select(x => (int)x.Number));
            Assert.Equal("110/125", (string)((dynamic)dev.WeldList[0]).Dn);
        }

        /// <summary>
        /// ZERN800 keeps no weld records; its settings set is what goes over the cable (read with
        /// command 59, written with 58). The set as the welder sends it is read, written again the
        /// way the cable would carry it, and read back by a second device.
        /// </summary>
        [Theory]
        [InlineData("ZERN-800 PLUS", 0, DeviceModel.ZERN_800)]
        [InlineData("unknown name", 2, DeviceModel.ZERN_2000)]     // falls back to the model code
        public void Zern800SettingsSet_WrittenAndReadBack(string name, byte code, DeviceModel model)
        {
            var set = new MemoryStream();
            var s = new BinarySerializer(set) { UseDelays = false };
            s.WriteBeginStruct(0);
            s.WriteDataStringACSII(1, name);
            s.WriteDataU16(2, 4321);
            Day.Serialize(s, 3);
            Day.AddYears(1).Serialize(s, 4);
            Day.AddYears(-2).Serialize(s, 5);
            s.WriteDataS8(6, -3);
            s.WriteDataS8(7, 4);
            s.WriteDataU16(8, 500);
            s.WriteDataU8(9, code);
            s.WriteDataBool(11, true);
            s.WriteDataBool(12, false);
            s.WriteDataS8(16, 2);
            s.WriteDataBool(17, true);
            s.WriteDataStringACSII(18, "{NF:4}/{RP:4}");
            s.WriteDataBool(19, true);
            s.WriteDataU8(21, 47);
            s.WriteDataU8(22, 35);
            s.WriteBeginStruct(23);
            s.WriteDataDouble(1, 0.5);
            s.WriteDataDouble(2, 1.25);
            s.WriteDataU8(3, 90);
            s.WriteDataU8(4, 48);
            s.WriteDataU8(5, 8);
            s.WriteEndData();
            s.WriteDataU8(24, 51);
            s.WriteBeginStruct(28);
            s.WriteDataStringUNICODE(1, "Fabryka");
            s.WriteDataStringUNICODE(2, "Dział");
            s.WriteDataStringUNICODE(3, "ul. Długa 2");
            s.WriteEndData();
            s.WriteEndData();

            var dev = ReadSet(set.ToArray());
            Assert.Equal(model, dev.DeviceType.DeviceModel);
            Assert.False(dev.RecordWelding.Enabled);
            Assert.Equal(4321, dev.SerialNumber.Number);
            Assert.Equal(3.5, dev.Cables.Length);
            Assert.Equal(48, dev.WeldingPowerLimits.MaxVoltage);
            Assert.Null(dev.WeldingModes);

            var written = new MemoryStream();
            Call(dev, "ZestawSerialize", new BinarySerializer(written) { UseDelays = false }, (byte)0);
            var back = ReadSet(written.ToArray());

            Assert.Equal(model, back.DeviceType.DeviceModel);
            Assert.Equal(4321, back.SerialNumber.Number);
            Assert.Equal(Day.AddYears(1), back.CalibrationDates.ValidityDate);
            Assert.Equal(Day.AddYears(-2), ((WelderSerialNumber)back.SerialNumber).ManufactureDate);
            Assert.Equal(-3, back.WeldingPower.VoltageCorrection);
            Assert.Equal(4, back.WeldingPower.CurrentCorrection);
            Assert.Equal(2, back.InputPower.VoltageCorrection);
            Assert.True(back.Cooling.Cooling);
            Assert.Equal("{NF:4}/{RP:4}", back.SerialNumber.Format);
            Assert.Equal(47, back.Temperatures.OutsideCorrection);
            Assert.Equal(51, back.Temperatures.TransformerCorrection);
            Assert.Equal(3.5, back.Cables.Length);
            Assert.Equal(8, back.WeldingPowerLimits.MinVoltage);
            Assert.Equal(90, back.WeldingPowerLimits.MaxCurrent);
            Assert.True(back.RecordWelding.Traceability);
            Assert.Equal("ul. Długa 2", back.WelderManufacturer.Address1);
            // Sections the welder did not send are not sent back.
            Assert.Null(back.VerifyWeldFitting);
            Assert.Null(back.WeldingModes);
            Assert.Equal(Serialized(dev), Serialized(back));
        }

        static ZERN800Device ReadSet(byte[] image)
        {
            var dev = Start<ZERN800Device>(DeviceBrand.ZERN800);
            Call(dev, "ZestawDeserialize", BinarySerializer.Deserialize(new MemoryStream(image)));
            return dev;
        }

        static byte[] Serialized(ZERN800Device dev)
        {
            var m = new MemoryStream();
            Call(dev, "ZestawSerialize", new BinarySerializer(m) { UseDelays = false }, (byte)0);
            return m.ToArray();
        }

        // The set's reader and writer are private: the cable commands 58/59 are their only callers.
        static void Call(ZERN800Device dev, string method, params object[] args) =>
            typeof(ZERN800Device).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dev, args);
    }
}
