// Stand-in for Microsoft.Xaml.Behaviors' XAML namespace (Microsoft.Xaml.Behaviors.Wpf, not served).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]
