// Stand-in for Syncfusion's SfDataGrid (Syncfusion.SfGrid.WPF): assembly attributes (XAML namespace, theme dictionary).
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid")]
