using System.Windows.Controls;

namespace LanvaVo.View.Parameters
{
  /// <summary>
  /// Logika interakcji dla klasy Traceability.xaml
  /// </summary>
  public partial class Traceability : UserControl
  {
    public Traceability()
    {
      InitializeComponent();
    }
  }
}
