// Stand-in for Prism.Wpf's XAML namespace: prism:ViewModelLocator and prism:RegionManager.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
