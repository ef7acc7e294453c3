/*
 * Drives a progress window through storyboards. Once "Load" completes, "Loading" begins.
 * ClosingWindow plays "Unload" and closes the window when it finishes.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace LanvaVo.View.UHEN25_CNC
{
  /// <summary>
  /// Interaction logic for ProgressForm.xaml
  /// </summary>
  public partial class ProgressForm : Window
  {
    public ProgressForm()
    {
      InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // This handler only hooks completion; it does not start "Load" itself.
      Storyboard sb = (Storyboard)FindResource("Load");
      sb.Completed += s_Completed;
    }

    private void s_Completed(object sender, System.EventArgs e)
    {
      Storyboard sb = (Storyboard)FindResource("Loading");
      sb.Begin();
    }

    public void ClosingWindow()
    {
      Storyboard sb = (Storyboard)FindResource("Unload");
      sb.Completed += unload_Completed;
      sb.Begin();
    }

    private void unload_Completed(object sender, System.EventArgs e)
    {
      this.Close();
    }
  }
}
