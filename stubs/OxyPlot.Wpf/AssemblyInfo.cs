// Stand-in for OxyPlot.Wpf: assembly attributes (XAML namespace).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
