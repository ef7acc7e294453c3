// Stand-in for Prism 6 (Prism.Wpf): the XAML namespace the views use.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
