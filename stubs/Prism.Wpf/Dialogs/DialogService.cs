// Stand-in for Prism.Wpf's Prism.Services.Dialogs.DialogService: shows the view registered under a dialog name in a
// window whose DataContext is the view's IDialogAware view model (wired like AutoWireViewModel when the view has none).
using System.Windows;
using System.Windows.Data;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Services.Dialogs;

public class DialogService : IDialogService
{
    private readonly IContainerProvider _container;

    public DialogService(IContainerProvider container)
    {
        _container = container;
    }

    public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        var view = (FrameworkElement)_container.Resolve(typeof(object), name);
        if (ViewModelLocator.GetAutoWireViewModel(view) is null) ViewModelLocator.SetAutoWireViewModel(view, true);
        if (view.DataContext is not IDialogAware viewModel)
        {
            // Prism throws NullReferenceException in this case, not InvalidOperationException as
            // this stub does.
            throw new InvalidOperationException($"the DataContext of dialog {name} is not an IDialogAware");
        }

        // A plain Window here, unlike Prism, which shows an IDialogWindow that can be replaced by
        // registration and styled through Dialog.WindowStyle.
        var window = new Window
        {
            Content = view,
            DataContext = viewModel,
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };
        window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));
        var owner = System.Windows.Application.Current?.MainWindow;
        if (owner != null && owner != window && owner.IsVisible) window.Owner = owner;

        IDialogResult? result = null;
        Action<IDialogResult> requestClose = r =>
        {
            result = r;
            window.Close();
        };
        viewModel.RequestClose += requestClose;
        window.Closing += (_, e) => e.Cancel = !viewModel.CanCloseDialog();
        window.Closed += (_, _) =>
        {
            viewModel.RequestClose -= requestClose;
            viewModel.OnDialogClosed();
            callback?.Invoke(result ?? new DialogResult(ButtonResult.None));
        };

        viewModel.OnDialogOpened(parameters ?? new DialogParameters());
        window.ShowDialog();
    }
}
