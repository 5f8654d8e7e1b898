using System.Windows;

// The lookless controls (Rotator, ShadowTextBlock) take their styles from Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
