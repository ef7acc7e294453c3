using System.Windows.Controls;

namespace LanvaVo.View
{
    /// <summary>
    /// Expanded map pin of one weld, with its details; its DataContext is a <see cref="PinInfo"/>.
    /// </summary>
    public partial class ZgrzewExpandPushPin : UserControl
    {
        public ZgrzewExpandPushPin()
        {
            InitializeComponent();
        }
    }
}
