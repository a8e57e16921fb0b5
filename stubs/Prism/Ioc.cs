// Stand-in for Prism.Ioc: a small dependency-injection container with Prism's registration API.
using System.Collections.Concurrent;
using System.Reflection;
using Prism.Mvvm;

namespace Prism.Ioc;

public interface IContainerProvider
{
    object Resolve(Type type);
    bool IsRegistered(Type type);
}

public interface IContainerRegistry
{
    IContainerRegistry Register(Type from, Type to);
    IContainerRegistry RegisterSingleton(Type from, Type to);
    IContainerRegistry RegisterInstance(Type type, object instance);
    IContainerRegistry RegisterFactory(Type type, Func<object> factory, bool singleton = false);
    IContainerRegistry Register(Type type, Type to, string name);
    bool IsRegistered(Type type);
}

public interface IContainerExtension : IContainerProvider, IContainerRegistry
{
    object Resolve(Type type, string name);
    new bool IsRegistered(Type type);
}

public class Container : IContainerExtension
{
    private sealed class Registration
    {
        public required Func<object> Create;
        public bool Singleton;
        public object? Instance;
        public Type? ImplementationType;
    }

    private readonly ConcurrentDictionary<(Type, string), Registration> _registrations = new();
    [ThreadStatic] private static int _depth;

    private IContainerRegistry Add(Type type, string? name, Registration registration)
    {
        _registrations[(type, name ?? "")] = registration;
        return this;
    }

    public IContainerRegistry Register(Type from, Type to) =>
        Add(from, null, new Registration { Create = () => Construct(to), ImplementationType = to });

    public IContainerRegistry RegisterSingleton(Type from, Type to) =>
        Add(from, null, new Registration { Create = () => Construct(to), Singleton = true, ImplementationType = to });

    public IContainerRegistry RegisterInstance(Type type, object instance) =>
        Add(type, null, new Registration { Create = () => instance, Singleton = true, Instance = instance, ImplementationType = instance.GetType() });

    public IContainerRegistry RegisterFactory(Type type, Func<object> factory, bool singleton = false) =>
        Add(type, null, new Registration { Create = factory, Singleton = singleton });

    public IContainerRegistry Register(Type type, Type to, string name) =>
        Add(type, name, new Registration { Create = () => Construct(to), ImplementationType = to });

    public bool IsRegistered(Type type) => _registrations.ContainsKey((type, ""));

    internal Type? GetRegisteredType(Type type, string name) =>
        _registrations.TryGetValue((type, name), out var r) ? r.ImplementationType : null;

    public object Resolve(Type type) => Resolve(type, null!);

    public object Resolve(Type type, string name)
    {
        if (_registrations.TryGetValue((type, name ?? ""), out var registration))
        {
            if (!registration.Singleton) return Guarded(registration.Create);
            lock (registration)
                return registration.Instance ??= Guarded(registration.Create);
        }
        if (!string.IsNullOrEmpty(name))
            throw new InvalidOperationException($"No registration named '{name}' for type {type.FullName}.");
        if (CanConstruct(type)) return Guarded(() => Construct(type));
        throw new InvalidOperationException($"Type {type.FullName} is not registered and cannot be constructed.");
    }

    private static object Guarded(Func<object> create)
    {
        _depth++;
        try
        {
            if (_depth > 100) throw new InvalidOperationException("Resolution depth exceeded (circular dependency?).");
            return create();
        }
        finally { _depth--; }
    }

    private static bool CanConstruct(Type t) =>
        t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t != typeof(string)
        && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructors().Length > 0;

    private bool CanResolve(ParameterInfo p) =>
        IsRegistered(p.ParameterType) || p.HasDefaultValue || CanConstruct(p.ParameterType);

    private object Construct(Type type)
    {
        var ctors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToList();
        if (ctors.Count == 0) throw new InvalidOperationException($"Type {type.FullName} has no public constructor.");
        var ctor = ctors.FirstOrDefault(c => c.GetParameters().All(CanResolve)) ?? ctors[0];
        var args = ctor.GetParameters().Select(p =>
            !IsRegistered(p.ParameterType) && p.HasDefaultValue ? p.DefaultValue : Resolve(p.ParameterType)).ToArray();
        try { return ctor.Invoke(args); }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException);
            throw;
        }
    }
}

public static class ContainerLocator
{
    private static IContainerExtension? _current;
    public static IContainerExtension Current => _current!;
    public static void SetContainerExtension(IContainerExtension c) => _current = c;
}

public static class ContainerExtensions
{
    public static T Resolve<T>(this IContainerProvider p) => (T)p.Resolve(typeof(T));
    public static bool IsRegistered<T>(this IContainerProvider p) => p.IsRegistered(typeof(T));
    public static bool IsRegistered<T>(this IContainerRegistry r) => r.IsRegistered(typeof(T));
    public static bool IsRegistered<T>(this IContainerExtension c) => c.IsRegistered(typeof(T));

    public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom =>
        r.Register(typeof(TFrom), typeof(TTo));
    public static IContainerRegistry Register<T>(this IContainerRegistry r) => r.Register(typeof(T), typeof(T));
    public static IContainerRegistry Register<T>(this IContainerRegistry r, Func<T> factory) =>
        r.RegisterFactory(typeof(T), () => factory()!);
    public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom =>
        r.RegisterSingleton(typeof(TFrom), typeof(TTo));
    public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r) => r.RegisterSingleton(typeof(T), typeof(T));
    public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r, Func<T> factory) =>
        r.RegisterFactory(typeof(T), () => factory()!, true);
    public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry r, T instance) =>
        r.RegisterInstance(typeof(T), instance!);

    public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry r, string? name = null) =>
        r.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

    public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry r, string? name = null)
    {
        ViewModelLocationProvider.Register<TView, TViewModel>();
        return r.RegisterForNavigation<TView>(name);
    }
}
