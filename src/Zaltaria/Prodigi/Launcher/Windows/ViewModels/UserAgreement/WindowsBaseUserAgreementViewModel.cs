/*
 * Windows view model for the user agreement screen that connects an embedded WebView2 page to
 * launcher navigation and focus handling. When navigated to, it subscribes to the embedded view's
 * navigation-completed and web-message events, then shows the native control. When navigated from,
 * it cleans up the embedded view. After a page loads, it injects scripts and stores the page text
 * in WebViewText. Messages posted by the page are mapped to accept-button, focus and foreground
 * actions.
 */
using System;
using Zaltaria.Prodigi.Launcher.ViewModels.UserAgreement;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Helpers;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Enum;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Controls;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Regions;

namespace Zaltaria.Prodigi.Launcher.Windows.ViewModels.UserAgreement;

public class WindowsBaseUserAgreementViewModel : BaseUserAgreementViewModel
{
    private readonly IOperatingSystemControllers _operatingSystemControllers;

    public WindowsBaseUserAgreementViewModel(IEventAggregator eventAggregator,
        ISoundPlayer soundPlayer,
        IProdigiTtsServiceClient ttsClient,
        IProdigiHotkeyService hotkeyService,
        WindowControlsViewModel windowControlsViewModel,
        IOperatingSystemControllers operatingSystemControllers) : base(eventAggregator, soundPlayer, ttsClient, hotkeyService, windowControlsViewModel)
    {
        _operatingSystemControllers = operatingSystemControllers;
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        base.OnNavigatedTo(navigationContext);

        EmbeddedWebView.IfNotNull(embeddedWebView =>
        {
            embeddedWebView.OnNavigationCompleted += WebViewControlOnNavigationCompleted;
            embeddedWebView.OnWebMessageReceived += HandleWebMessage;
        });

        DisplayNativeControl?.Invoke();
    }

    public override void OnNavigatedFrom(NavigationContext navigationContext)
    {
        base.OnNavigatedFrom(navigationContext);

        EmbeddedWebView?.Cleanup();
    }

    protected virtual void HandleWebMessage(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        // A null or unlisted value matches no case, so that message is ignored.
        WebMessage? message = JsonHelper.SafeDeserializeNullableObject<WebMessage>(e.WebMessageAsJson);

        switch (message)
        {
            case WebMessage.AcceptButtonFocusReceived:
                EnableAcceptButton?.Invoke();
                break;
            case WebMessage.FocusNext:
                // Focus is leaving the web page, so the launcher window is forced to the
                // foreground before the tap sound and the focus callback run.
                _operatingSystemControllers.ProcessController.ForceCurrentWindowToForeground();
                _soundPlayer.PlayDebounceAsync(PlayableSoundEffect.Tap);

                FocusNext?.Invoke();
                break;
            case WebMessage.FocusPrevious:
                _operatingSystemControllers.ProcessController.ForceCurrentWindowToForeground();
                _soundPlayer.PlayDebounceAsync(PlayableSoundEffect.Tap);

                FocusPrevious?.Invoke();
                break;
            case WebMessage.FocusWebView:
                FocusWebView?.Invoke();
                break;
        }
    }

    private async void WebViewControlOnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        // Stops on a failed navigation or when the host's native control is not a WebView2; the
        // pattern also binds webView for the script calls below.
        if (!e.IsSuccess || ((NativeControlHostWithOverlay?)EmbeddedWebView)?.NativeControl is not WebView2 webView) return;

        ((NativeControlHostWithOverlay?)EmbeddedWebView)!.ShowOverlay(false);

        // Each script is awaited in turn, so shortcut and focus handlers are registered before the
        // page text is read.
        await webView.CoreWebView2.ExecuteScriptAsync(LocalizedStrings.SetupControlShortcutKeys());
        await webView.CoreWebView2.ExecuteScriptAsync(LocalizedStrings.RegisterNextAndPreviousFocus());
        await webView.CoreWebView2.ExecuteScriptAsync(LocalizedStrings.RegisterFirstTabKeyFocus());

        string childrenText = await webView.CoreWebView2.ExecuteScriptAsync(LocalizedStrings.GetInternalText());
        // ExecuteScriptAsync returns the script result as JSON, so a string comes back quoted and
        // escaped; deserializing unwraps it, e.g. "\"Terms\"" becomes Terms.
        WebViewText = JsonConvert.DeserializeObject<string>(childrenText)!;
    }
}
