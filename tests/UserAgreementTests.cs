/*
 * Drives the user agreement pages through the headless shell. Open shows the shell, navigates the
 * main region to a page and returns that page's view model. Choose runs the page's accept or
 * decline command and drains the UI dispatcher. The tests then check the saved licence state, the
 * view left active, and how web messages become key events.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Microsoft.Web.WebView2.WinForms;
using Prism.Ioc;
using Prism.Regions;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.ViewModels.UserAgreement;
using Zaltaria.Prodigi.Launcher.Views;
using Zaltaria.Prodigi.Launcher.Views.UserAgreement;
using Zaltaria.Prodigi.Launcher.Windows.ViewModels.UserAgreement;
using Zaltaria.Prodigi.ProdigiCommon.Prism;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Controls;

namespace Prodigi.Tests;

public class UserAgreementTests
{
    /// <summary>
    /// The view currently active in the main region, read after each navigation.
    /// </summary>
    private static object? Page => ContainerLocator.Current.Resolve<IRegionManager>().GetRegion(Regions.MAIN_REGION).ActiveView;

    /// <summary>
    /// Fails the test unless the page's data context is a T.
    /// </summary>
    private static T Open<T>(string page) where T : BaseUserAgreementViewModel
    {
        TestApp.ShowShell();
        ContainerLocator.Current.Resolve<IRegionManager>().RequestNavigate(Regions.MAIN_REGION, page);
        // Runs the queued navigation so that Page already holds the new view.
        Dispatcher.UIThread.RunJobs();
        return Assert.IsType<T>(((Control)Page!).DataContext);
    }

    private static void Choose(BaseUserAgreementViewModel page, bool accept)
    {
        (accept ? page.AcceptCommand : page.DeclineCommand).Execute(null);
        // Lets the command's queued work, such as saving and navigating, finish before the asserts
        // read it.
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public void TheLicenceIsSavedAsDeclinedOrAcceptedAndAcceptingOpensTheUserPage()
    {
        var appInitialization = ContainerLocator.Current.Resolve<IAppInitializationService>();
        // Declining keeps the licence page active and leaves the licence not accepted.
        Choose(Open<WindowsLicenseAgreementViewModel>(NavigationRegions.LICENSE_AGREEMENT), false);
        Assert.False(appInitialization.IsLicenseAgreementAccepted());
        Assert.IsType<LicenseAgreementView>(Page);

        Choose(Open<WindowsLicenseAgreementViewModel>(NavigationRegions.LICENSE_AGREEMENT), true);
        Assert.True(appInitialization.IsLicenseAgreementAccepted());
        Assert.IsType<UserView>(Page);
    }

    [AvaloniaFact]
    public void DecliningTheBetaDisclaimerGoesBackAndAcceptingOpensTheUserPage()
    {
        // Opens the licence page first, so declining the disclaimer has a page to go back to.
        Open<WindowsLicenseAgreementViewModel>(NavigationRegions.LICENSE_AGREEMENT);
        Choose(Open<WindowsBetaDisclaimerViewModel>(NavigationRegions.BETA_DISCLAIMER), false);
        Assert.IsType<LicenseAgreementView>(Page);

        Choose(Open<WindowsBetaDisclaimerViewModel>(NavigationRegions.BETA_DISCLAIMER), true);
        Assert.IsType<UserView>(Page);
    }

    [AvaloniaFact]
    public void KeyMessagesOfThePageBecomeKeyEventsWithTheirKeyAndModifiers()
    {
        var page = Open<WindowsBetaDisclaimerViewModel>(NavigationRegions.BETA_DISCLAIMER);
        var keys = new List<(Key, KeyModifiers)>();
        page.OnWebViewKeyDown = e => keys.Add((e.Key, e.KeyModifiers));
        // Throws an InvalidCastException unless the embedded view is a
        // NativeControlHostWithOverlay wrapping a WebView2.
        var webView = (WebView2)((NativeControlHostWithOverlay)page.EmbeddedWebView!).NativeControl!;
        foreach (var (key, modifiers) in new[] { ("a", "\"CtrlKey\":true"), ("7", "\"ShiftKey\":true,\"AltKey\":true"), ("enter", "\"CtrlKey\":false"), ("é", "\"AltKey\":false") })
        {
            // For example, "a" becomes {"Key":"a","CtrlKey":true}.
            webView.RaiseWebMessage($"{{\"Key\":\"{key}\",{modifiers}}}");
        }

        // A plain string message that is not a key, so it must add nothing to the four expected
        // events.
        webView.RaiseWebMessage("\"FocusNext\"");
        // Polls up to 100 times, 20 ms apart (about two seconds), until four events have arrived.
        for (var i = 0; i < 100 && keys.Count < 4; i++)
        {
            Thread.Sleep(20);
            Dispatcher.UIThread.RunJobs();
        }

        // A page posts its messages one by one; the stand-in may deliver them in any order.
        (Key, KeyModifiers)[] expected = [(Key.A, KeyModifiers.Control), (Key.D7, KeyModifiers.Shift | KeyModifiers.Alt), (Key.Enter, KeyModifiers.None), (Key.None, KeyModifiers.None)];
        // Sorting both sides compares them whatever the order of arrival; "é" is expected as
        // Key.None.
        Assert.Equal(expected.Order(), keys.Order());
    }
}
