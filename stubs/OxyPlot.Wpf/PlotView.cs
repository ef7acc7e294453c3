// Stand-in for OxyPlot.Wpf.PlotView: holds the OxyPlot.Core model and updates it on InvalidatePlot; draws nothing.
using System.Windows;
using System.Windows.Controls;
using OxyPlot;

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView),
                new PropertyMetadata(null, (d, e) => ((PlotView)d).InvalidatePlot(true)));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Updates the model (its data too when updateData is set) and asks for a redraw.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            var model = Model as IPlotModel;
            if (model != null) model.Update(updateData);
            InvalidateVisual();
        }
    }
}
