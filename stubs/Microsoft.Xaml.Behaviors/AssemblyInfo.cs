// Stand-in for Microsoft.Xaml.Behaviors: maps its XAML namespace onto the CLR namespace, as the callers' XAML uses
// it (xmlns:b="http://schemas.microsoft.com/xaml/behaviors", then b:Interaction.Triggers, b:EventTrigger,
// b:InvokeCommandAction).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
