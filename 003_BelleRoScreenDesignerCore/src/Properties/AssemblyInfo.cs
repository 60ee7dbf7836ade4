using System.Windows;

// The default control templates (the screen editor's) are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// The tests check the undo/redo naming rules, which are internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ScreenDesign.Tests")]
