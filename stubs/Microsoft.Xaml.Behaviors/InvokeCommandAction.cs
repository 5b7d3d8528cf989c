// Stand-in for Microsoft.Xaml.Behaviors.Wpf's InvokeCommandAction: runs the bound command with its parameter.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors;

public sealed class InvokeCommandAction : TriggerAction
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
        nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
        nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    /// <summary>
    /// The event arguments in parameter are never passed on, as in the library unless
    /// PassEventArgsToCommand or EventArgsConverter is set.
    /// </summary>
    protected override void Invoke(object? parameter)
    {
        var command = Command;
        var commandParameter = CommandParameter;
        if (command != null && command.CanExecute(commandParameter)) command.Execute(commandParameter);
    }

    protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
}
