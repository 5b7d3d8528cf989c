// Stand-in for Prism.Wpf's registration extensions on IContainerRegistry: a view for navigation or a dialog is
// registered as object under its name (the view type's name unless given).
namespace Prism.Ioc;

public static class RegistrationExtensions
{
    public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry) =>
        containerRegistry.Register(typeof(object), typeof(TView), typeof(TView).Name);

    public static void RegisterDialog<TView>(this IContainerRegistry containerRegistry, string? name = null) =>
        containerRegistry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
}
