// Stand-in for the Extended.Wpf.Toolkit package: maps the toolkit's XAML namespace to this
// assembly so that the windows' XAML compiles against it.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
