// Stand-in for Microsoft Report Viewer's WinForms ReportViewer: holds the LocalReport; draws no report.
using System.ComponentModel;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public enum DisplayMode
    {
        PrintLayout
    }

    public delegate void ReportPrintEventHandler(object sender, ReportPrintEventArgs e);

    public class ReportPrintEventArgs : CancelEventArgs
    {
    }

    public class ReportViewer : UserControl
    {
        public ReportViewer()
        {
            LocalReport = new LocalReport();
        }

        public LocalReport LocalReport { get; private set; }

        /// <summary>
        /// Raised when the shown report is printed.
        /// </summary>
        public event ReportPrintEventHandler Print;

        public void SetDisplayMode(DisplayMode mode)
        {
        }

        public void RefreshReport()
        {
        }
    }
}
