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
    void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);

    void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
}

public interface IDialogParameters
{
    void Add(string key, object value);

    bool ContainsKey(string key);

    T GetValue<T>(string key);
}

public class DialogParameters : IDialogParameters
{
    private readonly Dictionary<string, object> _values = new();

    public void Add(string key, object value) => _values[key] = value;

    public bool ContainsKey(string key) => _values.ContainsKey(key);

    public T GetValue<T>(string key) => _values.TryGetValue(key, out var value) ? (T)value : default!;
}

public enum ButtonResult
{
    None = 0,
    OK = 1,
    Cancel = 2,
    Abort = 3,
    Retry = 4,
    Ignore = 5,
    Yes = 6,
    No = 7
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
