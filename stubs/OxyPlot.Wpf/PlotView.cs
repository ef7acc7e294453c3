// Stand-in for OxyPlot.Wpf.PlotView: holds the OxyPlot.Core model; draws nothing.
using System.Windows.Controls;
using OxyPlot;

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public PlotModel Model { get; set; }

        /// <summary>
        /// Asks for a redraw, which draws nothing.
        /// </summary>
        public void InvalidatePlot(bool updateData)
        {
            InvalidateVisual();
        }
    }
}
