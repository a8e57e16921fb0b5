/*
 * Shows the beta disclaimer as a themed embedded web page and handles the user's answer. Each
 * navigation to the page builds a fresh web view with colours from the current theme, then hands
 * over to the base. Accepting logs telemetry and moves the main region to the user region.
 * Declining logs telemetry and goes back. JSON messages posted by the page are also read as
 * keyboard events, turned into Avalonia key arguments and raised through OnWebViewKeyDown.
 */
using Avalonia.Input;
using Zaltaria.Prodigi.Common.Windows.Utils.Controls;
using Zaltaria.Prodigi.Launcher.Views.Overlay;
using Zaltaria.Prodigi.ProdigiCommon.Helpers;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web;
using Zaltaria.Prodigi.ProdigiCommon.Prism;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Tts.Builders;
using Zaltaria.Prodigi.ProdigiCommon.Tts.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.WebViews.Helpers;
using Prism.Events;
using Prism.Regions;

namespace Zaltaria.Prodigi.Launcher.Windows.ViewModels.UserAgreement;

public sealed class
    WindowsBetaDisclaimerViewModel : WindowsBaseUserAgreementViewModel
{
    /// <summary>
    /// Used only by AcceptExecute, to move the main region on.
    /// </summary>
    private readonly IRegionManager _regionManager;

    public WindowsBetaDisclaimerViewModel(
        IEventAggregator eventAggregator,
        IRegionManager regionManager,
        ISoundPlayer soundPlayer,
        IProdigiTtsServiceClient ttsServiceClient,
        IProdigiHotkeyService hotkeyService,
        WindowControlsViewModel windowControlsViewModel,
        IOperatingSystemControllers operatingSystemControllers)
        : base(eventAggregator, soundPlayer, ttsServiceClient, hotkeyService, windowControlsViewModel,
            operatingSystemControllers)
    {
        _regionManager = regionManager;
    }

    public override string
        Title => Resources.Launcher.beta_disclaimer
            .DisplayString;

    public override string
        BackgroundColor => ColorTheme
            .GetMixedColor();

    public override string
        TextColor => ColorTheme
            .GetForegroundColor();

    public override string
        ButtonBackgroundColor =>
        ColorTheme.GetBackgroundColor();

    public override string
        ButtonBorderColor =>
        ColorTheme.GetForegroundColor();

    public override string
        WebviewBackgroundColor =>
        ColorTheme.HexBackgroundColor();

    public override string
        WebViewBorderColor =>
        LocatorTheme.GetLocatorColor();

    public override string
        WebViewContent =>
        Resources.License
            .Beta_Disclaimer;

    public override bool
        PersistInHistory()
    {
        return false;
    }

    public override void
        OnNavigatedTo(
            NavigationContext navigationContext)
    {
        // The scrollbar colours are crossed against the page's colours. The track takes the text
        // (foreground) colour, and the bar's foreground takes the page background, so the bar
        // stands out from both the page and the text.
        var configuration =
            new WebViewConfiguration
            {
                DefaultBackgroundColor = WebviewBackgroundColor,
                DefaultTextColor =
                    ColorTheme
                        .HexForegroundColor(),
                ScrollBarForegroundColor =
                    ColorTheme
                        .HexBackgroundColor(),
                ScrollBarBackgroundColor =
                    ColorTheme
                        .HexForegroundColor(),
                ScrollBarThumbColor =
                    ColorTheme
                        .GetMixedColor()
            };
        // Replaces any earlier web view on every visit. It is assigned before base.OnNavigatedTo
        // runs, so the base sees this page's view. The overlay brushes are parsed from theme
        // colour strings. PositionAnchor stays null when no OverlayPositionAnchor delegate is set.
        EmbeddedWebView =
            new MicrosoftWebView(
                WebViewHelper.GetThemedUri(
                    WebviewBackgroundColor),
                WebViewContent,
                configuration)
            {
                Content =
                    new UserAgreementOverlayView
                    {
                        ProgressRingColor = Avalonia.Media.SolidColorBrush.Parse(LocatorTheme.GetLocatorColor()),
                        OverlayBackGroundColor = Avalonia.Media.SolidColorBrush.Parse(ColorTheme.GetBackgroundColor())
                    },
                PositionAnchor =
                    OverlayPositionAnchor?.Invoke()
            };
        base.OnNavigatedTo(
            navigationContext);
    }

    public override async Task
        AnnounceControl(string text,
            TtsMessageTargetControl target)
    {
        // Wraps the plain text in a builder so it goes through the same AnnounceAsync path as
        // other speech. The result is discarded.
        var message =
            new TtsMessageBuilder();
        message.AddText(
            text);

        _ = await AnnounceAsync(message,
            target: target);
    }

    protected override async Task
        AnnounceNavigationAsync(
            NavigationType navigationType =
                NavigationType.ToRight,
            bool announceNewPage = false)
    {
        // Both parameters are ignored. It always speaks the disclaimer title's TTS string on the
        // Main target and cancels whatever announcement is current.
        _ = await AnnounceAsync(
            Resources.Launcher.beta_disclaimer
                .TtsString,
            target: TtsMessageTargetControl
                .Main,
            debounceType: DebounceType
                .CancelCurrent);
    }

    protected override void
        AcceptExecute()
    {
        // The tick sound is started without being awaited, so the logging and navigation below do
        // not wait for it.
        _soundPlayer.PlayDebounceAsync(
            PlayableSoundEffect
                .Tick);
        NLogger.Info(
            TelemetryConstants.Files
                .LicenseBetaDisclaimerAccept,
            TelemetryConstants.Files
                .LicenseBetaDisclaimer);
        // Unlike the license page, no navigation parameters are passed to the user region.
        _regionManager
            .RequestNavigate(Regions.MAIN_REGION,
                NavigationRegions.USER);
    }

    protected override void
        DeclineExecute()
    {
        _soundPlayer.PlayDebounceAsync(
            PlayableSoundEffect
                .Tick);
        NLogger.Info(
            TelemetryConstants.Files
                .LicenseBetaDisclaimerDecline,
            TelemetryConstants.Files
                .LicenseBetaDisclaimer);
        GoBack();
    }

    protected override void
        HandleWebMessage(
            object sender,
            Microsoft.Web.WebView2.Core.
                CoreWebView2WebMessageReceivedEventArgs
                arg)
    {
        // The base processes the message first. The same JSON is then tried as a keyboard event,
        // and nothing is raised when deserialization yields null.
        base.HandleWebMessage(
            sender,
            arg);
        var msg =
            JsonHelper
                .SafeDeserializeObject<
                    WebKeyboardEventMessage>(
                    arg.WebMessageAsJson);
        if (msg is
            { })
        {
            // Only Key and KeyModifiers are filled in from the page's message.
            var keyEventArgs =
                new KeyEventArgs
                {
                    Key = MapStringToKey(
                        msg.Key),
                    KeyModifiers =
                        MapModifierKeys(
                            msg)
                };
            OnWebViewKeyDown?.Invoke(
                keyEventArgs);
        }
    }

    /// <summary>
    /// The order of checks matters. A single letter is upper-cased ("a" becomes "A", then Key.A). A
    /// single digit gets a "D" prefix ("5" becomes "D5", then Key.D5). Without that prefix,
    /// Enum.TryParse would read "5" as the raw enum value 5. Any other name is parsed
    /// case-insensitively ("enter" gives Key.Enter), and unknown names give Key.None. The key must
    /// not be null because Length is read first.
    /// </summary>
    private static Key
        MapStringToKey(
            string key)
    {
        if (key.Length ==
            1 &&
            char.IsLetter(
                key[0]) &&
            Enum.TryParse(
                key
                    .ToUpperInvariant(),
                out Key letterKey))
            return letterKey;
        if (key.Length ==
            1 &&
            char.IsDigit(
                key[0]) &&
            Enum.TryParse(
                "D" +
                key,
                out Key digitKey))
            return digitKey;
        return
            Enum.TryParse(key,
                true,
                out Key
                    parsedKey)
                ? parsedKey
                : Key.None;
    }

    /// <summary>
    /// Starts with no modifiers and ORs in one flag per pressed key; for example, Ctrl and Shift
    /// give Control | Shift. Only Ctrl, Shift and Alt are read from the message.
    /// </summary>
    private static KeyModifiers
        MapModifierKeys(
            WebKeyboardEventMessage
                args)
    {
        KeyModifiers modifiers =
            0;
        modifiers |= args
            .CtrlKey
            ? KeyModifiers.Control
            : 0;
        modifiers |= args
            .ShiftKey
            ? KeyModifiers.Shift
            : 0;
        modifiers |= args
            .AltKey
            ? KeyModifiers.Alt
            : 0;
        return modifiers;
    }
}
