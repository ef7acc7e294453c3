// Stand-in for Microsoft Report Viewer's LocalReport: keeps the report path and data sources it is given; renders nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        public LocalReport()
        {
            DataSources = new Collection<ReportDataSource>();
        }

        public string ReportPath { get; set; }

        public Collection<ReportDataSource> DataSources { get; private set; }

        /// <summary>
        /// Nothing is rendered, so the parameters go unused.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
        }
    }
}
