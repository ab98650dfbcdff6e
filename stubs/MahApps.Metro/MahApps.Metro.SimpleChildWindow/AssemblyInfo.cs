// Stand-in for MahApps.Metro.SimpleChildWindow: the XAML namespace of ChildWindow and where its default style lives.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/simplechildwindow", "MahApps.Metro.SimpleChildWindow")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
