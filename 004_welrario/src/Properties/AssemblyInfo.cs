using System.Windows;

// Default styles of the custom controls (DefaultButton, ImageButton, ImageTextButton, CustomListBox)
// are in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
