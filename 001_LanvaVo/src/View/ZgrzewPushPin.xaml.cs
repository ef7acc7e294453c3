using System.Windows.Controls;

namespace LanvaVo.View
{
    /// <summary>
    /// Map pin of one weld; its DataContext is a <see cref="PinInfo"/>.
    /// </summary>
    public partial class ZgrzewPushPin : UserControl
    {
        public ZgrzewPushPin()
        {
            InitializeComponent();
        }
    }
}
