using System;
using System.Linq;
using System.IO;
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
        [Fact]
        public void RowsHandedToTheReportCarryEachWeldsFields()
        {
            var device = BascomTests.Open(BascomTests.Data("welds.zee"));

            var info = new WeldsRaportHeaderData { NumerRaportu = "7/2026" };
            var report = new PrintReport(ReportsFactory.GetWeldsReportPath(device.DeviceType.DeviceBrand, device.DeviceType.DeviceModel, device.SoftwareVersion, "en"));
            report.AddDataSource("ZgrzewInfo", info);
            report.AddDataSource("Zgrzewy", ((System.Collections.Generic.IEnumerable<dynamic>)device.WeldList).Select(z => new WeldsReportRowData(info, z, "en")).ToArray());

            Assert.Equal("Reports/BASCOM_ZEEN/Privotec_en.rdlc", report.ReportPath);
            Assert.True(File.Exists(report.ReportPath));
            Assert.Equal(new[] { "ZgrzewInfo", "Zgrzewy" }, report.DataSources.Select(d => d.Name));
            Assert.Same(info, ((WeldsRaportHeaderData[])report.DataSources[0].Value).Single());
            var rows = (WeldsReportRowData[])report.DataSources[1].Value;
            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Numer));
            Assert.Equal(new DateTime(2026, 1, 10, 8, 15, 0).ToShortDateString(), rows[0].Data.Split('\n')[0]);
            Assert.Equal("110\r\n125", rows[0].Dn);
            Assert.Equal("OPER.01", rows[0].Operator);
            Assert.Equal("2", rows[1].Ocena);
        }

        [Theory]
        [InlineData(DeviceBrand.ZEXNv4, DeviceModel.NONE, "1.0.0", "Reports/ZEXNv4/Privotec_pl.rdlc")]
        [InlineData(DeviceBrand.BASCOM, DeviceModel.BASCOM_UHEN25_PLUS, "3.1.6", "Reports/BASCOM_UHEN/Privotec_pl.rdlc")]
        [InlineData(DeviceBrand.ZEXN4000, DeviceModel.NONE, "2.2.5", "Reports/ZEXN4000/2.0.0-2.2.5/Privotec_pl.rdlc")]
        [InlineData(DeviceBrand.ZEXN4000, DeviceModel.NONE, "2.2.6", "Reports/ZEXN4000/Privotec_pl.rdlc")]
        public void ReportTemplateAndItsLanguagesAreFoundForTheBrand(DeviceBrand brand, DeviceModel model, string version, string path)
        {
            Assert.Equal(path, ReportsFactory.GetWeldsReportPath(brand, model, new Version(version), "pl"));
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
            var name = "NumerRaportu" + Guid.NewGuid().ToString("N");

            Assert.Equal(2020, registry.GetValue(name, 2020));
            Assert.Equal(2020, registry.GetValue(name, 0));
            registry.SetValue(name, 8);
            Assert.Equal(8, registry.GetValue(name, 0));
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Torlenia\LanvaVo", true).DeleteValue(name);
        }
    }
}
