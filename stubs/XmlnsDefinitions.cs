// Stand-in: maps the XAML namespaces of Extended.Wpf.Toolkit and OxyPlot.Wpf, which the package
// registry does not serve, onto the stand-ins in this project.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
