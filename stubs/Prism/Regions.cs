// Stand-in for Prism.Regions: ContentControl regions, navigation by view name, journal, region behaviours.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Prism.Ioc;
using Prism.Mvvm;

[assembly: Avalonia.Metadata.XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions;

public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
{
    private readonly List<KeyValuePair<string, object>> _items = new();

    public void Add(string key, object value) => _items.Add(new(key, value));
    public object? this[string key] => _items.FirstOrDefault(i => i.Key == key).Value;
    public bool ContainsKey(string key) => _items.Exists(i => i.Key == key);
    public int Count => _items.Count;

    public T? GetValue<T>(string key) => TryGetValue<T>(key, out var value) ? value : default;

    public bool TryGetValue<T>(string key, out T? value)
    {
        value = default;
        foreach (var item in _items)
        {
            if (item.Key != key) continue;
            if (item.Value is T t) { value = t; return true; }
            if (item.Value is IConvertible)
            {
                try { value = (T)Convert.ChangeType(item.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)); return true; }
                catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException) { }
            }
            return false;
        }
        return false;
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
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

public class NavigationContext
{
    public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters? parameters)
    {
        NavigationService = navigationService;
        Uri = uri;
        Parameters = parameters ?? new NavigationParameters();
    }

    public IRegionNavigationService NavigationService { get; }
    public Uri Uri { get; }
    public NavigationParameters Parameters { get; }
}

public class NavigationResult
{
    public NavigationResult(NavigationContext context, bool? result) { Context = context; Result = result; }
    public NavigationResult(NavigationContext context, Exception error) { Context = context; Result = false; Error = error; }

    public NavigationContext Context { get; }
    public bool? Result { get; }
    public Exception? Error { get; }
}

public interface IRegionNavigationJournalEntry
{
    Uri Uri { get; }
    NavigationParameters? Parameters { get; }
}

public interface IRegionNavigationJournal
{
    bool CanGoBack { get; }
    void GoBack();
    IRegionNavigationJournalEntry? CurrentEntry { get; }
}

public interface IRegionNavigationService
{
    IRegion Region { get; }
    IRegionNavigationJournal Journal { get; }
    void RequestNavigate(Uri target, Action<NavigationResult>? callback = null, NavigationParameters? parameters = null);
}

public interface IRegion
{
    string Name { get; }
    IRegionManager RegionManager { get; }
    IRegionNavigationService NavigationService { get; }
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
    IRegionManager RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters? navigationParameters = null);
    bool ContainsRegion(string regionName);
    IRegion GetRegion(string regionName);
}

public class RegionManager : IRegionManager
{
    public static readonly AttachedProperty<string?> RegionNameProperty =
        AvaloniaProperty.RegisterAttached<RegionManager, AvaloniaObject, string?>("RegionName");

    static RegionManager()
    {
        RegionNameProperty.Changed.AddClassHandler<ContentControl>((host, e) => OnRegionNameChanged(host, e.NewValue as string));
    }

    public static string? GetRegionName(AvaloniaObject element) => element.GetValue(RegionNameProperty);
    public static void SetRegionName(AvaloniaObject element, string? value) => element.SetValue(RegionNameProperty, value);

    private readonly IRegionBehaviorFactory _behaviorFactory;
    private readonly ConcurrentDictionary<string, IRegion> _regions = new();

    public RegionManager(IRegionBehaviorFactory behaviorFactory) => _behaviorFactory = behaviorFactory;

    private static void OnRegionNameChanged(ContentControl host, string? name)
    {
        var container = ContainerLocator.Current;
        if (string.IsNullOrEmpty(name) || container == null || !container.IsRegistered(typeof(IRegionManager))) return;
        if (container.Resolve(typeof(IRegionManager)) is RegionManager manager)
            manager.AddRegion(new ContentControlRegion(name, host, manager));
    }

    private void AddRegion(IRegion region)
    {
        _regions[region.Name] = region;
        foreach (var key in _behaviorFactory.Keys)
        {
            var behavior = _behaviorFactory.CreateFromKey(key);
            behavior.Region = region;
            behavior.Attach();
        }
    }

    public IRegionManager RequestNavigate(string regionName, string target) =>
        RequestNavigate(regionName, target, _ => { }, null);

    public IRegionManager RequestNavigate(string regionName, string target, NavigationParameters navigationParameters) =>
        RequestNavigate(regionName, target, _ => { }, navigationParameters);

    public IRegionManager RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters? navigationParameters = null)
    {
        var uri = new Uri(target, UriKind.RelativeOrAbsolute);
        if (_regions.TryGetValue(regionName, out var region))
            region.NavigationService.RequestNavigate(uri, navigationCallback, navigationParameters);
        else
            navigationCallback?.Invoke(new NavigationResult(new NavigationContext(null!, uri, navigationParameters),
                new InvalidOperationException($"Region '{regionName}' does not exist.")));
        return this;
    }

    public bool ContainsRegion(string regionName) => _regions.ContainsKey(regionName);

    public IRegion GetRegion(string regionName) =>
        _regions.TryGetValue(regionName, out var region) ? region : throw new KeyNotFoundException($"Region '{regionName}' does not exist.");
}

internal sealed class ContentControlRegion : IRegion
{
    public ContentControlRegion(string name, ContentControl host, IRegionManager manager)
    {
        Name = name;
        Host = host;
        RegionManager = manager;
        NavigationService = new RegionNavigationService(this);
    }

    public ContentControl Host { get; }
    public string Name { get; }
    public IRegionManager RegionManager { get; }
    public IRegionNavigationService NavigationService { get; }
    public ObservableCollection<object> Views { get; } = new();
    public object? ActiveView => Views.Count > 0 ? Views[^1] : null;
}

internal sealed record JournalEntry(Uri Uri, NavigationParameters? Parameters) : IRegionNavigationJournalEntry;

internal sealed class RegionNavigationJournal : IRegionNavigationJournal
{
    private readonly Stack<IRegionNavigationJournalEntry> _back = new();
    private readonly RegionNavigationService _service;
    private bool _currentPersists;

    public RegionNavigationJournal(RegionNavigationService service) => _service = service;

    public IRegionNavigationJournalEntry? CurrentEntry { get; private set; }
    public bool CanGoBack => _back.Count > 0;

    public void GoBack()
    {
        if (_back.TryPeek(out var entry)) _service.Navigate(entry.Uri, null, entry.Parameters, entry);
    }

    internal void Record(IRegionNavigationJournalEntry entry, bool persistInHistory)
    {
        if (CurrentEntry != null && _currentPersists) _back.Push(CurrentEntry);
        CurrentEntry = entry;
        _currentPersists = persistInHistory;
    }

    internal void WentBack(IRegionNavigationJournalEntry entry, bool persistInHistory)
    {
        if (_back.TryPeek(out var top) && ReferenceEquals(top, entry)) _back.Pop();
        CurrentEntry = entry;
        _currentPersists = persistInHistory;
    }
}

internal sealed class RegionNavigationService : IRegionNavigationService
{
    private readonly ContentControlRegion _region;
    private readonly RegionNavigationJournal _journal;

    public RegionNavigationService(ContentControlRegion region)
    {
        _region = region;
        _journal = new RegionNavigationJournal(this);
    }

    public IRegion Region => _region;
    public IRegionNavigationJournal Journal => _journal;

    public void RequestNavigate(Uri target, Action<NavigationResult>? callback = null, NavigationParameters? parameters = null) =>
        Navigate(target, callback, parameters, null);

    // backEntry is the journal entry being returned to by GoBack (not recorded again), or null for a new navigation.
    internal void Navigate(Uri target, Action<NavigationResult>? callback, NavigationParameters? parameters, IRegionNavigationJournalEntry? backEntry)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Invoke(() => Navigate(target, callback, parameters, backEntry));
            return;
        }
        var context = new NavigationContext(this, target, parameters);
        NavigationResult result;
        try
        {
            var name = target.OriginalString;
            var current = _region.ActiveView;
            var view = IsReusable(current, name, context) ? current! : CreateView(name);
            if (current != null) Notify(current, a => a.OnNavigatedFrom(context));
            if (backEntry == null) _journal.Record(new JournalEntry(target, parameters), PersistInHistory(view));
            else _journal.WentBack(backEntry, PersistInHistory(view));
            if (!ReferenceEquals(view, current))
            {
                _region.Host.Content = view;
                if (current != null) _region.Views.Remove(current);
                _region.Views.Add(view);
            }
            Notify(view, a => a.OnNavigatedTo(context));
            result = new NavigationResult(context, true);
        }
        catch (Exception e)
        {
            result = new NavigationResult(context, e);
        }
        callback?.Invoke(result);
    }

    private static object CreateView(string name)
    {
        var container = ContainerLocator.Current;
        var view = container.Resolve(typeof(object), name);
        if (view is StyledElement element && element.DataContext == null
            && ViewModelLocationProvider.GetViewModelType(view.GetType()) is { } viewModelType)
            element.DataContext = container.Resolve(viewModelType);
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
