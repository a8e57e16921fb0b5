/*
 * Checks that ViewFactory builds views only from a full type name.
 */
using Avalonia.Headless.XUnit;
using Zaltaria.Prodigi.Launcher.Windows;
using Zaltaria.Prodigi.Launcher.Windows.Views;

namespace Prodigi.Tests;

public class ViewFactoryTests
{
    [AvaloniaFact]
    public void CreatesTheAppAndTheMainWindowByFullNameAndNothingElse()
    {
        // A lower-case full name still creates App, so the name lookup ignores case.
        Assert.IsType<App>(ViewFactory.CreateInstance("zaltaria.prodigi.launcher.windows.app"));
        Assert.IsType<MainWindow>(ViewFactory.CreateInstance(typeof(MainWindow).FullName!));
        Assert.Null(ViewFactory.CreateInstance("MainWindow"));
    }
}
