// Stand-in for Prism.Avalonia's PrismApplication: builds the container, regions and shell for an Avalonia app.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

namespace Prism;

public abstract class PrismApplication : Application
{
    private IContainerExtension _container = null!;
    private AvaloniaObject? _shell;

    protected IContainerProvider Container => _container;

    public override void Initialize()
    {
        base.Initialize();
        var c = _container = new Prism.Ioc.Container();
        ContainerLocator.SetContainerExtension(c);
        c.RegisterFactory(typeof(IContainerExtension), () => c);
        c.RegisterFactory(typeof(IContainerProvider), () => c);
        c.RegisterFactory(typeof(IContainerRegistry), () => c);
        // Only the container itself, the event aggregator, the region behaviour factory and the
        // region manager are registered here, with none of Prism's module catalog, dialog service
        // or region adapters.
        c.RegisterSingleton<IEventAggregator, EventAggregator>();
        c.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
        c.RegisterSingleton<IRegionManager, RegionManager>();
        RegisterTypes(c);
        ConfigureViewModelLocator();
        ConfigureDefaultRegionBehaviors(c.Resolve<IRegionBehaviorFactory>());
        _shell = CreateShell();
        if (_shell is StyledElement { DataContext: null })
            ViewModelLocationProvider.AutoWireViewModelChanged(_shell, (v, vm) => ((StyledElement)v).DataContext = vm);
    }

    protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

    protected virtual void ConfigureViewModelLocator() => ViewModelLocationProvider.SetDefaultViewModelFactory(t => _container.Resolve(t));

    protected virtual void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
    {
    }

    protected abstract AvaloniaObject CreateShell();

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && _shell is Window window)
            desktop.MainWindow = window;
        OnInitialized();
        base.OnFrameworkInitializationCompleted();
    }

    protected virtual void OnInitialized()
    {
    }
}
