/*
 * Checks the weld report as the weld page builds it, where the templates are found for a brand,
 * model, version and language, and how the report number is stored in the registry. The Report
 * helper makes a PrintReport with a header data source and a row data source. The tests then read
 * the report's path and data sources, and load the template's RDL to compare its field names with
 * WeldsReportRowData by reflection. Devices with welds come from the helpers of the BascomTests,
 * ZEXNv4Tests and ButtFusionTests classes.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.Reports;
using LanvaVo.Services;
using Xunit;

namespace LanvaVo.Tests
{
    /// <summary>
    /// The weld report as WeldsPage.OkButton_Click hands it to PrintService: the rows made from a
    /// device family's weld list, and the report templates found for the brand.
    /// </summary>
    public class ReportsTests
    {
        /// <summary>As WeldsPage.OkButton_Click: the device's template in English, the header and a row a weld.</summary>
        static PrintReport Report(DeviceBase device, WeldsRaportHeaderData info)
        {
            // The path is relative, so the File.Exists check below resolves it against the test's
            // working directory.
            var report = new PrintReport(ReportsFactory.GetWeldsReportPath(device.DeviceType.DeviceBrand, device.DeviceType.DeviceModel, device.SoftwareVersion, "en"));
            report.AddDataSource("ZgrzewInfo", info);
            // Each weld is typed dynamic, so the WeldsReportRowData constructor is chosen at run
            // time by the weld's own family type.
            report.AddDataSource("Zgrzewy", ((System.Collections.Generic.IEnumerable<dynamic>)device.WeldList).Select(z => new WeldsReportRowData(info, z, "en")).ToArray());
            return report;
        }

        [Fact]
        public void RowsHandedToTheReportCarryEachWeldsFields()
        {
            var device = BascomTests.Open(BascomTests.Data("welds.zee"));

            // Only the report number is set; the check below expects this same object as the
            // single item of the first data source.
            var info = new WeldsRaportHeaderData { NumerRaportu = "7/2026" };
            var report = Report(device, info);

            Assert.Equal("Reports/BASCOM_ZEEN/Privotec_en.rdlc", report.ReportPath);
            Assert.True(File.Exists(report.ReportPath));
            // The data sources keep the order in which AddDataSource was called.
            Assert.Equal(new[] { "ZgrzewInfo", "Zgrzewy" }, report.DataSources.Select(d => d.Name));
            Assert.Same(info, ((WeldsRaportHeaderData[])report.DataSources[0].Value).Single());
            var rows = (WeldsReportRowData[])report.DataSources[1].Value;
            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Numer));
            // The Data field holds the date on its first line; both sides use ToShortDateString,
            // so the check holds under any current culture.
            Assert.Equal(new DateTime(2026, 1, 10, 8, 15, 0).ToShortDateString(), rows[0].Data.Split('\n')[0]);
            // Two diameters, one per line.
            Assert.Equal("110\r\n125", rows[0].Dn);
            Assert.Equal("OPER.01", rows[0].Operator);
            Assert.Equal("2", rows[1].Ocena);
        }

        /// <summary>
        /// The template copied for the family names only fields its welds have: each field of the Zgrzewy data set,
        /// read from every row by name as the report engine reads it, gives no error.
        /// </summary>
        [Theory]
        [InlineData(DeviceBrand.ZEXNv4, "Reports/ZEXNv4/Privotec_en.rdlc", "Ksztaltka")]
        [InlineData(DeviceBrand.UHEN25, "Reports/UHEN25/Privotec_en.rdlc", "SDR")]
        [InlineData(DeviceBrand.BASCOM, "Reports/BASCOM_ZEEN/Privotec_en.rdlc", "CzasGrzania")]
        public void EveryRowFieldTheTemplateNamesReadsWithoutError(DeviceBrand brand, string path, string familyField)
        {
            DeviceBase device;
            if (brand == DeviceBrand.ZEXNv4)
            {
                // The ZEXNv4 welds are downloaded from a peer whose GetWeld answers with WeldBody;
                // with UsedSpace at 2 the test expects two rows.
                var peer = new ZEXNv4Tests.DevicePeer();
                peer.Bodies["GetWeld"] = ZEXNv4Tests.WeldBody;
                device = ZEXNv4Tests.Start(TestContainer.Create(), peer);
                device.RecordWelding.UsedSpace = 2;
                device.Execute(DeviceAction.DownloadWelds);
            }
            else if (brand == DeviceBrand.BASCOM)
                device = BascomTests.Open(BascomTests.Data("welds.zee"));
            else
                device = ButtFusionTests.Open(brand, ButtFusionTests.Nzg(brand, ButtFusionTests.Weld(2), ButtFusionTests.Weld(1)));

            var report = Report(device, new WeldsRaportHeaderData());
            // RDL elements are in the root's namespace, so every name searched for is built from
            // it.
            var rdl = XDocument.Load(report.ReportPath).Root;
            // Single throws unless the template has exactly one data set named Zgrzewy.
            var fields = rdl.Descendants(rdl.Name.Namespace + "DataSet").Single(d => (string)d.Attribute("Name") == "Zgrzewy")
                .Descendants(rdl.Name.Namespace + "DataField").Select(f => f.Value).ToList();
            var rows = (WeldsReportRowData[])report.DataSources[1].Value;

            Assert.Equal(path, report.ReportPath);
            Assert.Contains(familyField, fields);
            Assert.Equal(2, rows.Length);
            Assert.DoesNotContain(fields, f => rows.Any(r =>
            {
                // GetProperty gives null for a field that WeldsReportRowData lacks, so GetValue
                // then throws and is caught. A missing property therefore fails the test just as a
                // getter that throws does.
                try { typeof(WeldsReportRowData).GetProperty(f).GetValue(r); return false; }
                catch (Exception) { return true; }
            }));
        }

        [Theory]
        [InlineData(DeviceBrand.ZEXNv4, DeviceModel.NONE, "1.0.0", "Reports/ZEXNv4/Privotec_pl.rdlc")]
        [InlineData(DeviceBrand.BASCOM, DeviceModel.BASCOM_UHEN25_PLUS, "3.1.6", "Reports/BASCOM_UHEN/Privotec_pl.rdlc")]
        [InlineData(DeviceBrand.ZEXN4000, DeviceModel.NONE, "2.2.5", "Reports/ZEXN4000/2.0.0-2.2.5/Privotec_pl.rdlc")]
        [InlineData(DeviceBrand.ZEXN4000, DeviceModel.NONE, "2.2.6", "Reports/ZEXN4000/Privotec_pl.rdlc")]
        public void ReportTemplateAndItsLanguagesAreFoundForTheBrand(DeviceBrand brand, DeviceModel model, string version, string path)
        {
            // Version 2.2.5 maps to the 2.0.0-2.2.5 folder, while 2.2.6 maps to the brand's main
            // folder.
            Assert.Equal(path, ReportsFactory.GetWeldsReportPath(brand, model, new Version(version), "pl"));
            // The culture names are sorted, so the check does not depend on the order they are
            // returned in.
            Assert.Equal(new[] { "en", "pl" }, ReportsFactory.GetAvalilableReportCultures(brand, model, new Version(version)).Select(c => c.Name).OrderBy(n => n));
        }

        /// <summary>
        /// The report number and its year are kept under the RegistryPath setting (its default key): the first read
        /// stores the default, later reads give what was set.
        /// </summary>
        [Fact]
        public void ReportNumberIsKeptInTheRegistry()
        {
            var registry = new RegistryPropertyService();
            // The Guid in the N format gives each run its own value name, so no value left stored
            // from an earlier run can be read.
            var name = "NumerRaportu" + Guid.NewGuid().ToString("N");

            Assert.Equal(2020, registry.GetValue(name, 2020));
            // A default of 0 still gives 2020, which shows the first read stored its default.
            Assert.Equal(2020, registry.GetValue(name, 0));
            registry.SetValue(name, 8);
            Assert.Equal(8, registry.GetValue(name, 0));
            // Deletes the test's value so that repeated runs leave nothing behind under the key.
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Torlenia\LanvaVo", true).DeleteValue(name);
        }
    }
}
