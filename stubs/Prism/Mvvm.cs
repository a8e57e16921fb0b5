// Stand-in for Prism.Mvvm: maps view types to view model types and creates view models.
using System.Collections.Concurrent;

[assembly: Avalonia.Metadata.XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]

namespace Prism.Mvvm;

/// <summary>
/// Only explicitly registered views get a view model here, with no fallback to Prism's naming
/// convention for finding one.
/// </summary>
public static class ViewModelLocationProvider
{
    private static readonly ConcurrentDictionary<string, Type> _map = new();
    private static Func<Type, object> _factory = t => Activator.CreateInstance(t)!;

    public static void Register(string viewTypeName, Type viewModelType) => _map[viewTypeName] = viewModelType;
    public static void Register<TView, TViewModel>() => Register(typeof(TView).ToString(), typeof(TViewModel));
    public static void SetDefaultViewModelFactory(Func<Type, object> factory) => _factory = factory;
    public static Type? GetViewModelType(Type viewType) => _map.TryGetValue(viewType.ToString(), out var t) ? t : null;

    public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
    {
        if (GetViewModelType(view.GetType()) is { } viewModelType) setDataContextCallback(view, _factory(viewModelType));
    }
}
