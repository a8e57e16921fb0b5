// Stand-in for Prism.Regions: ContentControl regions, navigation by view name, journal, region behaviours.
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Prism.Ioc;
using Prism.Mvvm;

[assembly: Avalonia.Metadata.XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions;

/// <summary>
/// A plain list of pairs that allows duplicate keys, without Prism's lookup by key, TryGetValue or
/// GetValue.
/// </summary>
public class NavigationParameters : List<KeyValuePair<string, object>>
{
    public void Add(string key, object value) => Add(new(key, value));
}

public interface INavigationAware
{
    void OnNavigatedTo(NavigationContext navigationContext);
    bool IsNavigationTarget(NavigationContext navigationContext);
    void OnNavigatedFrom(NavigationContext navigationContext);
}

public interface IJournalAware
{
    bool PersistInHistory();
}

public class NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters? parameters)
{
    public IRegionNavigationService NavigationService { get; } = navigationService;
    public Uri Uri { get; } = uri;
    public NavigationParameters Parameters { get; } = parameters ?? new NavigationParameters();
}

/// <summary>
/// Only GoBack exists here, and no forward history is kept, unlike Prism's journal, which also goes
/// forward.
/// </summary>
public interface IRegionNavigationJournal
{
    void GoBack();
}

public interface IRegionNavigationService
{
    IRegionNavigationJournal Journal { get; }
}

public interface IRegion
{
    string Name { get; }
    ObservableCollection<object> Views { get; }
    object? ActiveView { get; }
}

public interface IRegionBehavior
{
    IRegion? Region { get; set; }
    void Attach();
}

public abstract class RegionBehavior : IRegionBehavior
{
    public IRegion? Region { get; set; }
    public void Attach() => OnAttach();
    protected abstract void OnAttach();
}

public interface IRegionBehaviorFactory
{
    void AddIfMissing(string behaviorKey, Type behaviorType);
    IEnumerable<string> Keys { get; }
    IRegionBehavior CreateFromKey(string key);
}

public class RegionBehaviorFactory : IRegionBehaviorFactory
{
    private readonly Dictionary<string, Type> _types = new();

    public void AddIfMissing(string behaviorKey, Type behaviorType)
    {
        lock (_types) _types.TryAdd(behaviorKey, behaviorType);
    }

    public IEnumerable<string> Keys { get { lock (_types) return _types.Keys.ToList(); } }

    public IRegionBehavior CreateFromKey(string key)
    {
        Type type;
        lock (_types) type = _types[key];
        return (IRegionBehavior)ContainerLocator.Current.Resolve(type);
    }
}

public interface IRegionManager
{
    IRegionManager RequestNavigate(string regionName, string target);
    IRegionManager RequestNavigate(string regionName, string target, NavigationParameters navigationParameters);
    IRegion GetRegion(string regionName);
}

public class RegionManager(IRegionBehaviorFactory behaviorFactory) : IRegionManager
{
    public static readonly AttachedProperty<string?> RegionNameProperty =
        AvaloniaProperty.RegisterAttached<RegionManager, AvaloniaObject, string?>("RegionName");

    static RegionManager()
    {
        // Only ContentControl hosts become regions here, while Prism also adapts items controls
        // and other hosts through region adapters.
        RegionNameProperty.Changed.AddClassHandler<ContentControl>((host, e) => OnRegionNameChanged(host, e.NewValue as string));
    }

    public static string? GetRegionName(AvaloniaObject element) => element.GetValue(RegionNameProperty);
    public static void SetRegionName(AvaloniaObject element, string? value) => element.SetValue(RegionNameProperty, value);

    private readonly ConcurrentDictionary<string, ContentControlRegion> _regions = new();

    private static void OnRegionNameChanged(ContentControl host, string? name)
    {
        var container = ContainerLocator.Current;
        if (string.IsNullOrEmpty(name) || container == null || !container.IsRegistered(typeof(IRegionManager))) return;
        if (container.Resolve(typeof(IRegionManager)) is RegionManager manager) manager.AddRegion(new ContentControlRegion(name, host));
    }

    private void AddRegion(ContentControlRegion region)
    {
        _regions[region.Name] = region;
        foreach (var key in behaviorFactory.Keys)
        {
            var behavior = behaviorFactory.CreateFromKey(key);
            behavior.Region = region;
            behavior.Attach();
        }
    }

    public IRegionManager RequestNavigate(string regionName, string target) => RequestNavigate(regionName, target, null!);

    // Like Prism without a callback: navigating in a missing region does nothing.
    public IRegionManager RequestNavigate(string regionName, string target, NavigationParameters navigationParameters)
    {
        var uri = new Uri(target, UriKind.RelativeOrAbsolute);
        if (_regions.TryGetValue(regionName, out var region)) region.Navigate(uri, navigationParameters, null);
        return this;
    }

    public IRegion GetRegion(string regionName) => _regions.TryGetValue(regionName, out var region)
        ? region
        : throw new KeyNotFoundException($"Region '{regionName}' does not exist.");
}

// The region, its navigation service and its journal in one.
internal sealed class ContentControlRegion(string name, ContentControl host) : IRegion, IRegionNavigationService, IRegionNavigationJournal
{
    internal sealed record Entry(Uri Uri, NavigationParameters? Parameters);

    private readonly Stack<Entry> _back = new();
    private Entry? _current;
    private bool _currentPersists;

    public string Name => name;
    public ObservableCollection<object> Views { get; } = new();
    public IRegionNavigationJournal Journal => this;
    public object? ActiveView => Views.Count > 0 ? Views[^1] : null;

    public void GoBack()
    {
        if (_back.TryPeek(out var entry)) Navigate(entry.Uri, entry.Parameters, entry);
    }

    // backEntry is the journal entry GoBack returns to (not recorded again), or null for a new navigation.
    // A failed navigation is dropped silently, as Prism does when no callback is given.
    internal void Navigate(Uri target, NavigationParameters? parameters, Entry? backEntry)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Invoke(() => Navigate(target, parameters, backEntry));
            return;
        }
        var context = new NavigationContext(this, target, parameters);
        try
        {
            var viewName = target.OriginalString;
            var current = ActiveView;
            // Only the active view is considered for reuse, and the old view is removed from
            // Views; in Prism earlier views stay in the region unless they opt out of being kept
            // alive, and any of them may be reused.
            var view = IsReusable(current, viewName, context) ? current! : CreateView(viewName);
            // A view model cannot veto the navigation here, while Prism first asks one that
            // implements IConfirmNavigationRequest.
            if (current != null) Notify(current, a => a.OnNavigatedFrom(context));
            var persists = PersistInHistory(view);
            if (backEntry == null)
            {
                if (_current != null && _currentPersists) _back.Push(_current);
            }
            else if (_back.TryPeek(out var top) && ReferenceEquals(top, backEntry))
            {
                _back.Pop();
            }
            _current = backEntry ?? new Entry(target, parameters);
            _currentPersists = persists;
            if (!ReferenceEquals(view, current))
            {
                host.Content = view;
                if (current != null) Views.Remove(current);
                Views.Add(view);
            }
            Notify(view, a => a.OnNavigatedTo(context));
        }
        catch (Exception)
        {
        }
    }

    private static object CreateView(string name)
    {
        var container = ContainerLocator.Current;
        var view = container.Resolve(typeof(object), name);
        if (view is StyledElement { DataContext: null } element && ViewModelLocationProvider.GetViewModelType(view.GetType()) is { } vmType)
            element.DataContext = container.Resolve(vmType);
        return view;
    }

    // Like Prism: the current view is kept when it is of the requested type and says it is the navigation target.
    private static bool IsReusable(object? current, string name, NavigationContext context)
    {
        if (current == null || ContainerLocator.Current is not Container container
            || container.GetRegisteredType(typeof(object), name) != current.GetType()) return false;
        if (DataContextOf(current) is INavigationAware vm) return vm.IsNavigationTarget(context);
        return current is not INavigationAware v || v.IsNavigationTarget(context);
    }

    private static object? DataContextOf(object view) => (view as StyledElement)?.DataContext;

    private static void Notify(object view, Action<INavigationAware> action)
    {
        var viewModel = DataContextOf(view);
        if (viewModel is INavigationAware vm) action(vm);
        if (view is INavigationAware v && !ReferenceEquals(v, viewModel)) action(v);
    }

    private static bool PersistInHistory(object view) =>
        (DataContextOf(view) is not IJournalAware vm || vm.PersistInHistory()) && (view is not IJournalAware v || v.PersistInHistory());
}
