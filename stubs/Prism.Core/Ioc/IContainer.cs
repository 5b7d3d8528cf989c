// Stand-in for Prism.Core's Prism.Ioc abstractions (IContainerProvider, IContainerRegistry, IContainerExtension)
// and the generic extension methods over them.
namespace Prism.Ioc;

/// <summary>
/// Narrower than Prism's IContainerProvider, which can also resolve with parameter overrides and
/// create scopes.
/// </summary>
public interface IContainerProvider
{
    object Resolve(Type type);

    object Resolve(Type type, string name);
}

/// <summary>
/// Narrower than Prism's IContainerRegistry, which also has unnamed, factory and scoped
/// registrations.
/// </summary>
public interface IContainerRegistry
{
    IContainerRegistry RegisterInstance(Type type, object instance);

    IContainerRegistry RegisterSingleton(Type from, Type to);

    /// <summary>One shared instance of <paramref name="type"/> for every service type.</summary>
    IContainerRegistry RegisterManySingleton(Type type, params Type[] serviceTypes);

    IContainerRegistry Register(Type from, Type to, string name);

    bool IsRegistered(Type type);
}

public interface IContainerExtension : IContainerProvider, IContainerRegistry
{
}

public static class IContainerProviderExtensions
{
    public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
}

public static class IContainerRegistryExtensions
{
    public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry registry, TInterface instance) =>
        registry.RegisterInstance(typeof(TInterface), instance!);

    public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
        registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

    public static bool IsRegistered<T>(this IContainerRegistry registry) => registry.IsRegistered(typeof(T));
}
