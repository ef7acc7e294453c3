// Stand-in for Microsoft Report Viewer's LocalReport: keeps the report path, data sources and parameters it is given; renders nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        private readonly List<ReportParameter> _parameters = new List<ReportParameter>();

        public LocalReport()
        {
            DataSources = new Collection<ReportDataSource>();
        }

        public string ReportPath { get; set; }

        public Collection<ReportDataSource> DataSources { get; private set; }

        /// <summary>
        /// A parameter set again replaces the earlier one of the same name.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                _parameters.RemoveAll(p => p.Name == parameter.Name);
                _parameters.Add(parameter);
            }
        }

        /// <summary>
        /// The parameters set so far.
        /// </summary>
        public IList<ReportParameter> GetParameters()
        {
            return _parameters.AsReadOnly();
        }
    }
}
