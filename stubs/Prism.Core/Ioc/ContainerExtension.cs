// Stand-in for the container behind Prism's IContainerExtension (Prism.DryIoc in the real program): registrations are
// accepted at any time, so on-demand modules can register after start; unregistered concrete classes are created
// through their widest public constructor.
using System.Reflection;

namespace Prism.Ioc;

public class ContainerExtension : IContainerExtension
{
    private readonly object _lock = new();
    private readonly Dictionary<(Type Type, string? Name), Func<object>> _registrations = new();

    // Singletons are keyed by their implementation type, so RegisterManySingleton shares one instance.
    private readonly Dictionary<Type, object> _singletons = new();

    public ContainerExtension()
    {
        RegisterInstance(typeof(IContainerExtension), this);
        RegisterInstance(typeof(IContainerProvider), this);
        RegisterInstance(typeof(IContainerRegistry), this);
    }

    public IContainerRegistry RegisterInstance(Type type, object instance)
    {
        return Add(type, null, () => instance);
    }

    public IContainerRegistry RegisterSingleton(Type from, Type to)
    {
        return Add(from, null, () => GetSingleton(to));
    }

    public IContainerRegistry RegisterManySingleton(Type type, params Type[] serviceTypes)
    {
        foreach (var serviceType in serviceTypes.Length == 0 ? type.GetInterfaces() : serviceTypes)
        {
            RegisterSingleton(serviceType, type);
        }

        return this;
    }

    public IContainerRegistry Register(Type from, Type to, string name)
    {
        return Add(from, name, () => Create(to));
    }

    public bool IsRegistered(Type type)
    {
        lock (_lock)
        {
            return _registrations.ContainsKey((type, null));
        }
    }

    public object Resolve(Type type)
    {
        return Resolve(type, null);
    }

    public object Resolve(Type type, string? name)
    {
        Func<object>? factory;
        lock (_lock)
        {
            _registrations.TryGetValue((type, name), out factory);
        }

        if (factory != null) return factory();
        if (name == null && type.IsClass && !type.IsAbstract) return Create(type);
        // Prism's containers report a failed resolution with ContainerResolutionException, not
        // InvalidOperationException as this stub does.
        throw new InvalidOperationException($"{type.FullName}{(name == null ? "" : $" ({name})")} is not registered");
    }

    private IContainerRegistry Add(Type type, string? name, Func<object> factory)
    {
        lock (_lock)
        {
            _registrations[(type, name)] = factory;
        }

        return this;
    }

    private object GetSingleton(Type type)
    {
        // The lock is re-entrant, so a singleton's constructor may resolve other singletons.
        lock (_singletons)
        {
            if (!_singletons.TryGetValue(type, out var instance))
            {
                instance = Create(type);
                _singletons[type] = instance;
            }

            return instance;
        }
    }

    private object Create(Type type)
    {
        // This stub takes the constructor with the most parameters even when some of them cannot
        // be resolved, unlike Prism.DryIoc, whose rules pick the widest constructor whose
        // arguments all resolve.
        var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
            .OrderByDescending(c => c.GetParameters().Length)
            .FirstOrDefault() ?? throw new InvalidOperationException($"{type.FullName} has no public constructor");
        var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
        return constructor.Invoke(arguments);
    }
}
