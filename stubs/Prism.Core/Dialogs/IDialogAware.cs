// Stand-in for Prism's dialog abstractions (Prism.Services.Dialogs): IDialogAware, IDialogService and the
// parameters and results they pass.
namespace Prism.Services.Dialogs;

public interface IDialogAware
{
    string Title { get; }

    event Action<IDialogResult> RequestClose;

    bool CanCloseDialog();

    void OnDialogClosed();

    void OnDialogOpened(IDialogParameters parameters);
}

public interface IDialogService
{
    void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
}

public interface IDialogParameters
{
}

public class DialogParameters : IDialogParameters
{
}

public enum ButtonResult
{
    /// <summary>
    /// Only None here, unlike Prism's ButtonResult, which also has OK, Cancel, Yes, No and others.
    /// </summary>
    None = 0
}

public interface IDialogResult
{
    ButtonResult Result { get; }

    IDialogParameters Parameters { get; }
}

public class DialogResult : IDialogResult
{
    public DialogResult(ButtonResult result, IDialogParameters? parameters = null)
    {
        Result = result;
        Parameters = parameters ?? new DialogParameters();
    }

    public ButtonResult Result { get; }

    public IDialogParameters Parameters { get; }
}
