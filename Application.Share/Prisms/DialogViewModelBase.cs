/*
 * Base for Prism dialog view models. It provides an observable Title and the RequestClose event,
 * allows closing by default, and does nothing on open or close unless overridden.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Services.Dialogs;

namespace Application.Share.Prisms;

/// <summary>
/// 对话框视图模型的基类
/// </summary>
public abstract class DialogViewModelBase : ObservableObject, IDialogAware
{
    private string _title = string.Empty;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public event Action<IDialogResult>? RequestClose;

    public virtual bool CanCloseDialog() => true;

    public virtual void OnDialogClosed()
    {
    }

    public virtual void OnDialogOpened(IDialogParameters parameters)
    {
    }
}
