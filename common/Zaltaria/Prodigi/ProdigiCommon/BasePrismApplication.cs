using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using Prism;
using Prism.Ioc;
using Zaltaria.Prodigi.Common.Windows.Window;

namespace Zaltaria.Prodigi.ProdigiCommon;

/// <summary>
/// Application base of the suite: applies the theme and shows the main window through its own Show.
/// </summary>
public abstract class BasePrismApplication : PrismApplication
{
    public bool IsTrial { get; protected set; }

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        base.Initialize();
    }

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
    }

    public override void OnFrameworkInitializationCompleted()
    {
        base.OnFrameworkInitializationCompleted();
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: WindowsBaseMainWindow window })
        {
            window.Show();
        }
    }
}
