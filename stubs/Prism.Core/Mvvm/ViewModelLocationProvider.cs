// Stand-in for Prism.Core's Prism.Mvvm.ViewModelLocationProvider: a view model registered for the view type, else
// the naming convention (…Views.XView -> …ViewModels.XViewModel in the view's assembly), created by the factory.
namespace Prism.Mvvm;

public static class ViewModelLocationProvider
{
    private static readonly Dictionary<string, Type> _typeFactories = new();
    private static Func<Type, object> _defaultViewModelFactory = type => Activator.CreateInstance(type)!;

    public static void SetDefaultViewModelFactory(Func<Type, object> viewModelFactory)
    {
        _defaultViewModelFactory = viewModelFactory;
    }

    public static void Register(string viewTypeName, Type viewModelType)
    {
        lock (_typeFactories) _typeFactories[viewTypeName] = viewModelType;
    }

    /// <summary>
    /// Only type registrations and the naming convention are used, unlike Prism, which also checks
    /// per-view factories and a replaceable view-to-view-model type resolver.
    /// </summary>
    public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
    {
        var viewType = view.GetType();
        Type? viewModelType;
        lock (_typeFactories) _typeFactories.TryGetValue(viewType.ToString(), out viewModelType);
        viewModelType ??= DefaultViewModelType(viewType);
        if (viewModelType == null) return;

        setDataContextCallback(view, _defaultViewModelFactory(viewModelType));
    }

    private static Type? DefaultViewModelType(Type viewType)
    {
        var viewName = viewType.FullName!.Replace(".Views.", ".ViewModels.");
        var suffix = viewName.EndsWith("View") ? "Model" : "ViewModel";
        return viewType.Assembly.GetType(viewName + suffix);
    }
}
