// Stand-in for Xceed.Wpf.Toolkit: maps its XAML namespace onto the CLR namespace, as the callers' XAML uses it
// (xmlns:xctk="http://schemas.xceed.com/wpf/xaml/toolkit", then xctk:IntegerUpDown), and points WPF at the default
// control templates in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
