using System.Windows;
using System.Windows.Controls;

namespace LanvaVo.View
{
    /// <summary>
    /// Busy window content with a title (<c>title</c>) and a progress bar showing <see cref="Value"/> (0-100).
    /// </summary>
    public partial class ProgressBarContent : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(int), typeof(ProgressBarContent));

        /// <summary>
        /// Set from the device's progress reports, which may come from another thread.
        /// </summary>
        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => Dispatcher.Invoke(() => SetValue(ValueProperty, value));
        }

        public ProgressBarContent()
        {
            InitializeComponent();
        }
    }
}
