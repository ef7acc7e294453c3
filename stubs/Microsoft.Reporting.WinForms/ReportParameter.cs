// Stand-in for Microsoft Report Viewer's ReportParameter: a named report parameter with its values, kept as given.
using System.Collections.Generic;

namespace Microsoft.Reporting.WinForms
{
    public class ReportParameter
    {
        public ReportParameter()
        {
            Values = new List<string>();
        }

        public ReportParameter(string name, string value)
            : this()
        {
            Name = name;
            Values.Add(value);
        }

        public string Name { get; set; }

        public List<string> Values { get; private set; }
    }
}
