/*
 * Drives the BASCOM brand end to end through a test container: Open starts the brand module,
 * optionally loads a sample weld file from the Data/Bascom folder beside this source, and the
 * tests check the BascomDevice header and the dynamic weld records it fills. The .uhn, .zee, .uhx
 * and .uhnx formats are read, one .uhn is edited on the fly, three of the formats are saved as
 * .uhx and reopened for a field-by-field comparison, and WeldsParser.SelectParser is checked for a
 * set of models. The constructor and Dispose switch the thread culture to en-US and back around
 * every test, so dates and decimals read the same on any machine.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.Tools.Parsers;
using Microsoft.Practices.Unity;
using Xunit;

namespace LanvaVo.Tests
{
    /// <summary>
    /// Bascom welders: weld files opened, saved and parsed through BASCOMModule and BascomDevice,
    /// everything short of the serial cable.
    /// </summary>
    public class BascomTests : IDisposable
    {
        // The formats the Bootstrapper registers.
        private static readonly IDateTimeParser Parser = new DateTimeParser(
            new[] { "yyyy-MM-dd", "dd.MM.yyyy", "MM/dd/yyyy", "M/d/yyyy" },
            new[] { "yyyy-MM-dd HH:mm:ss", "dd.MM.yyyy HH:mm:ss", "M/d/yyyy h:mm:ss tt" });

        // Dates and numbers are written in the culture the program runs in; restored afterwards.
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        /// <summary>
        /// The field initializer runs before this body, so _culture already holds the culture from
        /// before the switch.
        /// </summary>
        public BascomTests() => Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

        /// <summary>
        /// xUnit disposes the class after each test, so the culture is put back even when an
        /// assertion has thrown.
        /// </summary>
        public void Dispose() => Thread.CurrentThread.CurrentCulture = _culture;

        /// <summary>
        /// CallerFilePath fills source with the compile-time path of this file, so
        /// Data("welds.uhn") resolves to Data/Bascom/welds.uhn next to BascomTests.cs rather than
        /// under the build output, and the source tree must be present when the tests run.
        /// </summary>
        internal static string Data(string name, [CallerFilePath] string source = "") =>
            Path.Combine(Path.GetDirectoryName(source), "Data", "Bascom", name);

        /// <summary>
        /// Starts the brand module on connect and opens the file through the handler the module
        /// hooks on ZgrzewyFileTools.
        /// </summary>
        internal static BascomDevice Open(string file)
        {
            var container = TestContainer.Create();
            // The date parser is registered before Start, so it is already in the container when
            // the BASCOM module starts.
            container.RegisterInstance(Parser);
            // The cast throws InvalidCastException if the started brand's device is not a
            // BascomDevice.
            var dev = (BascomDevice)container.Start(DeviceBrand.BASCOM);
            // With a null file nothing is loaded; ParserIsChosenByModelName and the ReadXml check
            // use such an empty device.
            if (file != null)
                container.Resolve<ZgrzewyFileTools>().FileOpened(file);
            return dev;
        }

        [Fact]
        public void UhnTextFile_OpensIntoWeldList_DroppingTheMalformedRecord()
        {
            var dev = Open(Data("welds.uhn"));

            Assert.True(dev.Initialized);
            Assert.Equal(DeviceModel.BASCOM_UHEN25_PLUS, dev.DeviceType.DeviceModel);
            Assert.Equal(1234, dev.SerialNumber.Number);
            Assert.Equal(2015, dev.SerialNumber.ManufactureYear);
            Assert.Equal(new Version(3, 1, 6), dev.SoftwareVersion);
            Assert.Equal(new DateTime(2027, 5, 31), dev.CalibrationDates.ValidityDate);
            Assert.Equal("ul. Prosta 1", dev.WelderOwner.Name2);
            Assert.Equal(2, dev.WeldList.Count);
            Assert.Equal(new[] { "OPER.01", "OPER.02" }, dev.WelderOperatorList.Take(2).Select(o => o.Code));

            // Weld records are read through dynamic, so each value is cast to the expected type; a
            // misspelt property fails only at run time with a RuntimeBinderException.
            dynamic w = dev.WeldList[0];
            Assert.Equal(new DateTime(2026, 3, 15, 10, 30, 0), (DateTime)w.Date);
            Assert.Equal("110/125", (string)w.Dn);
            Assert.Equal(125d, (double?)w.DnII);
            Assert.Equal(11d, (double)w.SdrI);
            Assert.Equal(218, (int)w.HotplateMinTemp);
            Assert.Equal(TimeSpan.FromMinutes(9), (TimeSpan)w.T5);
            Assert.Equal(1.4, (double)w.PS2);
            Assert.Equal("DVS2207", (string)w.Norm);
            Assert.False((bool)w._HasError);
            // ponderation 5 = sun + wind, protection 3 = umbrella + tent
            OutdoorConditions oc = w.OutdoorConditions;
            Assert.Equal("1,0,1,1,1,0", oc.ToString());
            Assert.Equal(52, ((Location)w.Location).Latitude.Degrees);

            // The older 36-field record: no PS2 or Norm, no requested temperature, and error 17
            // is error 7 with an expired calibration.
            w = dev.WeldList[1];
            Assert.Equal(7, (int)w.ErrorCode);
            Assert.False((bool)w.CalibrationValidity);
            Assert.Equal(230, (int)w.HotplateMinTemp);
            // Fields this older record lacks read as 0 and an empty string rather than null.
            Assert.Equal(0d, (double)w.PS2);
            Assert.Equal("", (string)w.Norm);
            Assert.Equal(TimeSpan.FromMinutes(11), (TimeSpan)w.T6);
            // Location must be non-null for this line to pass; a record without a position gives
            // one whose HasValue is false.
            Assert.False(((Location)w.Location).HasValue);
        }

        /// <summary>
        /// A record that closes on the line it opens on reads as one spanning lines, and a
        /// latitude marked S, as Coordinate.ToString writes it, is south.
        /// </summary>
        [Fact]
        public void UhnTextFile_RecordOnOneLine_WithASouthernLatitude()
        {
            // Puts the operator code onto the line holding the time 10;30, matching either CRLF or
            // LF line endings, and turns every latitude ending 4.50" N to S, since string.Replace
            // changes all matches, not only the first.
            var text = Regex.Replace(File.ReadAllText(Data("welds.uhn")), @"10;30\r?\nOPER", "10;30;OPER").Replace("4.50\" N", "4.50\" S");
            // A GUID name gives each run its own file in the temp folder.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".uhn");
            File.WriteAllText(path, text);

            var dev = Open(path);

            Assert.Equal(2, dev.WeldList.Count);
            Latitude latitude = ((Location)((dynamic)dev.WeldList[0]).Location).Latitude;
            Assert.Equal(CardinalDirection.South, latitude.Direction);
            // Precision 3 rounds both sides to three decimals before comparing, and south makes
            // DecimalDegrees negative.
            Assert.Equal(-52.218, latitude.DecimalDegrees, 3);
            // The second record is still parsed after the first was folded onto one line.
            Assert.Equal(7, (int)((dynamic)dev.WeldList[1]).ErrorCode);
        }

        [Fact]
        public void ZeeTextFile_OpensIntoWeldList_WithTheZeParser()
        {
            var dev = Open(Data("welds.zee"));

            Assert.Equal(DeviceModel.BASCOM_ZEEN_1500, dev.DeviceType.DeviceModel);
            // This .zee device gets no Hotplate and no calibration validity date; both stay null
            // rather than getting a default.
            Assert.Null(dev.Hotplate);
            Assert.Null(dev.CalibrationDates.ValidityDate);
            Assert.Equal(2, dev.WeldList.Count);

            dynamic w = dev.WeldList[0];
            Assert.Equal(new DateTime(2026, 1, 10, 8, 15, 0), (DateTime)w.Date);
            Assert.Equal("110/125", (string)w.Dn);
            Assert.Equal(39.5, (double)w.WeldingVoltage);
            // WeldingCurrent is kept as text while WeldingVoltage is a double, so the expected
            // values differ in type.
            Assert.Equal("12.3", (string)w.WeldingCurrent);
            Assert.Equal(TimeSpan.FromSeconds(60), (TimeSpan)w.WeldingTime);
            Assert.Equal(TimeSpan.FromMinutes(5), (TimeSpan)w.CoolingTime);
            Assert.Equal("OPER.01", (string)w.Operator);
            Assert.False((bool)w._HasError);

            // 12 = error 2 with an expired calibration
            w = dev.WeldList[1];
            Assert.Equal("160", (string)w.Dn);
            Assert.Equal(2, (int)w.ErrorCode);
            Assert.False((bool)w.CalibrationValidity);
            // Error 2 is enough to set _HasError.
            Assert.True((bool)w._HasError);
        }

        [Fact]
        public void UhxFile_OpensIntoWeldList()
        {
            var dev = Open(Data("welds.uhx"));

            Assert.Equal(DeviceModel.BASCOM_UHEN10_PLUS, dev.DeviceType.DeviceModel);
            Assert.Equal(77, dev.SerialNumber.Number);
            Assert.Equal(new DateTime(2027, 5, 31), dev.CalibrationDates.ValidityDate);
            Assert.Equal("Firma UHX", dev.WelderOwner.Name1);
            Assert.Equal(2, dev.WeldList.Count);

            dynamic w = dev.WeldList[0];
            Assert.Equal(new DateTime(2026, 3, 15, 10, 30, 0), (DateTime)w.Date);
            Assert.Equal("110/125", (string)w.Dn);
            Assert.Equal("11.0", (string)w.SDR);
            Assert.Equal(TimeSpan.FromMinutes(3), (TimeSpan)w.T2);
            Assert.True(((OutdoorConditions)w.OutdoorConditions).Namiot);
            Assert.Equal(21, ((Location)w.Location).Longitude.Degrees);

            w = dev.WeldList[1];
            Assert.Equal("160", (string)w.Dn);
            // These values read as null through the nullable casts, unlike the 0 used for the
            // missing PS2 in the .uhn record.
            Assert.Null((double?)w.DnII);
            Assert.Null((double?)w.PI);
            Assert.True((bool)w._HasError);
            Assert.True(((OutdoorConditions)w.OutdoorConditions).Unsupported);
        }

        [Fact]
        public void UhnxFile_OpensIntoWeldList()
        {
            var dev = Open(Data("welds.uhnx"));

            Assert.Equal(DeviceModel.BASCOM_ZHCN_315RCNC, dev.DeviceType.DeviceModel);
            Assert.Equal(88, dev.SerialNumber.Number);
            Assert.Equal(new DateTime(2027, 5, 31), dev.CalibrationDates.ValidityDate);
            Assert.Equal("ul. Polna 4", dev.WelderOwner.Name2);
            // Firmware below 3.1.6 records no PS1, PS2 or T6.
            Assert.DoesNotContain("T6", dev.WeldRecordPropertyNameList);
            Assert.Single(dev.WeldList);

            dynamic w = dev.WeldList[0];
            Assert.Equal(new DateTime(2026, 4, 1, 7, 45, 0), (DateTime)w.Date);
            Assert.Equal(315d, (double)w.DnI);
            Assert.Null((double?)w.DnII);
            Assert.Equal(28.6, (double)w.EnI);
            Assert.Equal(TimeSpan.FromMinutes(30), (TimeSpan)w.T5);
            // Same six-flag order as the .uhn record's string above.
            Assert.Equal("0,1,0,0,1,1", ((OutdoorConditions)w.OutdoorConditions).ToString());
            Assert.Equal(19, ((Location)w.Location).Longitude.Degrees);
            Assert.False((bool)w._HasError);
        }

        [Theory]
        [InlineData("welds.uhx")]
        [InlineData("welds.uhn")]
        [InlineData("welds.zee")]
        public void SavedToUhx_ReadsBackUnchanged(string file)
        {
            // Each format in the rows, the .zee and .uhn text ones included, is written as .uhx
            // and read back through the same Open path.
            var saved = Open(Data(file));
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".uhx");
            try
            {
                // The try block guarantees the temp file is removed even when SaveToFile or an
                // assertion throws.
                saved.SaveToFile(path);
                var read = Open(path);

                Assert.Equal(saved.DeviceType.DeviceModel, read.DeviceType.DeviceModel);
                Assert.Equal(saved.SerialNumber.Number, read.SerialNumber.Number);
                Assert.Equal(saved.SerialNumber.ManufactureYear, read.SerialNumber.ManufactureYear);
                Assert.Equal(saved.SoftwareVersion, read.SoftwareVersion);
                Assert.Equal(saved.CalibrationDates.ValidityDate, read.CalibrationDates.ValidityDate);
                Assert.Equal(saved.WelderOwner.Name1, read.WelderOwner.Name1);
                Assert.Equal(saved.WeldList.Count, read.WeldList.Count);
                for (int i = 0; i < saved.WeldList.Count; i++)
                {
                    dynamic a = saved.WeldList[i], b = read.WeldList[i];
                    // Values are compared as text through Convert.ToString, which uses the en-US
                    // culture set in the constructor, so a 1.4 reads 1.4 on both sides; only names
                    // in the saved device's list are checked.
                    foreach (var name in saved.WeldRecordPropertyNameList)
                        Assert.Equal(Convert.ToString(a[name]), Convert.ToString(b[name]));
                }

                // The header read through IXmlSerializable.ReadXml as well: the short date that
                // WriteXml writes comes back.
                var again = Open(null);
                // The using closes the reader, and with it the file, before File.Delete in
                // finally.
                using (var reader = XmlReader.Create(path))
                    again.ReadXml(reader);
                Assert.Equal(saved.CalibrationDates.ValidityDate, again.CalibrationDates.ValidityDate);
                Assert.Equal(saved.SerialNumber.Number, again.SerialNumber.Number);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(DeviceModel.BASCOM_ZEEN_4000, typeof(string), true)]
        [InlineData(DeviceModel.BASCOM_ZERN_1500, typeof(BascomDevice.UhxWeld), true)]
        [InlineData(DeviceModel.BASCOM_ZEEN_1500, typeof(BascomDevice.UhnxWeld), false)]
        [InlineData(DeviceModel.BASCOM_UHEN25_CNC, typeof(BascomDevice.UhnxWeld), true)]
        [InlineData(DeviceModel.BASCOM_ZHCN_315RCNC, typeof(string), true)]
        [InlineData(DeviceModel.ZEEN_800, typeof(string), false)]
        public void ParserIsChosenByModelName(DeviceModel model, Type input, bool found)
        {
            // Starts the BASCOM module with no file before SelectParser is called; the returned
            // device is not used.
            Open(null);
            // Brand, version 3.1.6 and the date parser stay fixed, so only model name and input
            // type decide; for example UhnxWeld input finds a parser for UHEN25_CNC but not for
            // ZEEN_1500.
            var parser = WeldsParser.SelectParser(input, DeviceBrand.BASCOM, model, new Version(3, 1, 6), Parser);
            Assert.Equal(found, parser != null);
        }
    }
}
