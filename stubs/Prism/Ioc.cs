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

/// <summary>
/// Only four registration methods exist here, while Prism's IContainerRegistry also has instance,
/// scoped, many and named singleton registrations.
/// </summary>
public interface IContainerRegistry
{
    IContainerRegistry Register(Type from, Type to);
    IContainerRegistry RegisterSingleton(Type from, Type to);
    IContainerRegistry RegisterFactory(Type type, Func<object> factory);
    IContainerRegistry Register(Type from, Type to, string name);
}

public interface IContainerExtension : IContainerProvider, IContainerRegistry
{
    object Resolve(Type type, string name);
}

public class Container : IContainerExtension
{
    private sealed record Registration(Func<object> Create, bool Singleton, Type? Type)
    {
        public object? Instance;
    }

    private readonly ConcurrentDictionary<(Type, string), Registration> _registrations = new();

    private IContainerRegistry Add(Type type, string name, Func<object> create, bool singleton, Type? to)
    {
        _registrations[(type, name)] = new Registration(create, singleton, to);
        return this;
    }

    public IContainerRegistry Register(Type from, Type to) => Add(from, "", () => Construct(to), false, to);
    public IContainerRegistry RegisterSingleton(Type from, Type to) => Add(from, "", () => Construct(to), true, to);
    public IContainerRegistry RegisterFactory(Type type, Func<object> factory) => Add(type, "", factory, false, null);
    public IContainerRegistry Register(Type from, Type to, string name) => Add(from, name, () => Construct(to), false, to);
    public bool IsRegistered(Type type) => _registrations.ContainsKey((type, ""));

    internal Type? GetRegisteredType(Type type, string name) => _registrations.TryGetValue((type, name), out var r) ? r.Type : null;

    public object Resolve(Type type) => Resolve(type, null!);

    public object Resolve(Type type, string name)
    {
        if (_registrations.TryGetValue((type, name ?? ""), out var r))
        {
            if (!r.Singleton) return r.Create();
            lock (r)
                return r.Instance ??= r.Create();
        }
        if (!string.IsNullOrEmpty(name))
            throw new InvalidOperationException($"No registration named '{name}' for type {type.FullName}.");
        if (CanConstruct(type)) return Construct(type);
        throw new InvalidOperationException($"Type {type.FullName} is not registered and cannot be constructed.");
    }

    private static bool CanConstruct(Type t) =>
        t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t != typeof(string)
        && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructors().Length > 0;

    // The greediest public constructor whose parameters can all be resolved, else the greediest one.
    private object Construct(Type type)
    {
        var ctors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToList();
        var ctor = ctors.FirstOrDefault(c => c.GetParameters().All(p =>
            IsRegistered(p.ParameterType) || p.HasDefaultValue || CanConstruct(p.ParameterType))) ?? ctors[0];
        var args = ctor.GetParameters().Select(p =>
            !IsRegistered(p.ParameterType) && p.HasDefaultValue ? p.DefaultValue : Resolve(p.ParameterType)).ToArray();
        return ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
    }
}

public static class ContainerLocator
{
    public static IContainerExtension Current { get; private set; } = null!;
    public static void SetContainerExtension(IContainerExtension c) => Current = c;
}

public static class ContainerExtensions
{
    public static T Resolve<T>(this IContainerProvider p) => (T)p.Resolve(typeof(T));
    public static bool IsRegistered<T>(this IContainerProvider p) => p.IsRegistered(typeof(T));

    public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom =>
        r.Register(typeof(TFrom), typeof(TTo));
    public static IContainerRegistry Register<T>(this IContainerRegistry r) => r.Register(typeof(T), typeof(T));
    public static IContainerRegistry Register<T>(this IContainerRegistry r, Func<T> factory) =>
        r.RegisterFactory(typeof(T), () => factory()!);
    public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom =>
        r.RegisterSingleton(typeof(TFrom), typeof(TTo));
    public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r) => r.RegisterSingleton(typeof(T), typeof(T));

    public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry r, string? name = null) =>
        r.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

    public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry r, string? name = null)
    {
        ViewModelLocationProvider.Register<TView, TViewModel>();
        return r.RegisterForNavigation<TView>(name);
    }
}
