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

    protected IContainerProvider Container => _container;

    protected AvaloniaObject? MainWindow { get; private set; }

    public override void Initialize()
    {
        base.Initialize();
        _container = new Prism.Ioc.Container();
        ContainerLocator.SetContainerExtension(_container);
        _container.RegisterInstance<IContainerExtension>(_container);
        _container.RegisterInstance<IContainerProvider>(_container);
        _container.RegisterInstance<IContainerRegistry>(_container);
        _container.RegisterSingleton<IEventAggregator, EventAggregator>();
        _container.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
        _container.RegisterSingleton<IRegionManager, RegionManager>();

        RegisterTypes(_container);
        ConfigureViewModelLocator();
        ConfigureDefaultRegionBehaviors(_container.Resolve<IRegionBehaviorFactory>());

        MainWindow = CreateShell();
        if (MainWindow is StyledElement { DataContext: null })
            ViewModelLocationProvider.AutoWireViewModelChanged(MainWindow, (v, vm) => ((StyledElement)v).DataContext = vm);
    }

    protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

    protected virtual void ConfigureViewModelLocator() =>
        ViewModelLocationProvider.SetDefaultViewModelFactory(type => _container.Resolve(type));

    protected virtual void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
    {
    }

    protected abstract AvaloniaObject CreateShell();

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && MainWindow is Window window)
            desktop.MainWindow = window;
        OnInitialized();
        base.OnFrameworkInitializationCompleted();
    }

    protected virtual void OnInitialized()
    {
    }
}
