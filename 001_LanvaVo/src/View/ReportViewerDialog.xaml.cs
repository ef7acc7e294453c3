using System.Windows;

namespace LanvaVo.View
{
    /// <summary>
    /// Print preview window; PrintService sets the report, its data and parameters on <c>printPreview</c>.
    /// </summary>
    public partial class ReportViewerDialog : Window
    {
        public ReportViewerDialog()
        {
            InitializeComponent();
        }
    }
}
