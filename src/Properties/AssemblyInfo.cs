using System.Windows;

// Generic.xaml in this assembly holds the default styles; there are no per-theme dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
