// Stand-in for Microsoft Report Viewer's ReportParameter: a report parameter (the program hands on an empty list).
namespace Microsoft.Reporting.WinForms
{
    public class ReportParameter
    {
    }
}
