// Stand-in for Prism.Wpf's Prism.Mvvm.ViewModelLocator: AutoWireViewModel="True" sets the view's DataContext to the
// view model that ViewModelLocationProvider finds for it.
using System.Windows;

namespace Prism.Mvvm;

public static class ViewModelLocator
{
    public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
        "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, AutoWireViewModelChanged));

    public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

    public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

    private static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Unlike Prism's locator, this stub has no design-mode check, so it wires view models
        // inside the designer too.
        if ((bool?)e.NewValue != true) return;

        ViewModelLocationProvider.AutoWireViewModelChanged(d, (view, viewModel) => ((FrameworkElement)view).DataContext = viewModel);
    }
}
