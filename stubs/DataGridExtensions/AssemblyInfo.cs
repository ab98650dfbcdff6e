// Stand-in for DataGridExtensions: the XAML namespace of its attached properties.
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:tom-englert.de/DataGridExtensions", "DataGridExtensions")]
