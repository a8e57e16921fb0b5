/*
 * Base view model for an agreement page. Subclasses supply the Title and the HTML document and
 * override AcceptExecute and DeclineExecute. The view fills in the Action and Func hooks, which
 * let this class enable Accept, move focus, show the web view and forward key presses. On each
 * navigation to the page it keeps the navigation context, which GoBack uses later, and speaks the
 * title without awaiting it. All speech goes through AnnounceAsync, which turns a failure into a
 * logged warning and a false result.
 */
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Input;
using Prism.Events;
using Prism.Regions;
using ReactiveUI;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Tts.Builders;
using Zaltaria.Prodigi.ProdigiCommon.Tts.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.WebViews;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.Launcher.ViewModels.UserAgreement;

/// <summary>
/// A page showing an agreement document in a web view, with Accept and Decline.
/// </summary>
public class BaseUserAgreementViewModel : ReactiveObject, INavigationAware, IJournalAware
{
    protected readonly IEventAggregator _eventAggregator;
    protected readonly ISoundPlayer _soundPlayer;
    protected readonly IProdigiTtsServiceClient _ttsClient;

    /// <summary>
    /// Raising the change lets the ContentControl bound to this property in the view show the new
    /// web view.
    /// </summary>
    private IEmbeddedWebView? _embeddedWebView;
    private string _webViewText = string.Empty;
    /// <summary>
    /// Null until the first OnNavigatedTo; before then GoBack does nothing.
    /// </summary>
    private NavigationContext? _navigationContext;

    public BaseUserAgreementViewModel(IEventAggregator eventAggregator, ISoundPlayer soundPlayer, IProdigiTtsServiceClient ttsClient,
        IProdigiHotkeyService hotkeyService, WindowControlsViewModel windowControlsViewModel)
    {
        _eventAggregator = eventAggregator;
        _soundPlayer = soundPlayer;
        _ttsClient = ttsClient;
        AcceptCommand = ReactiveCommand.Create(AcceptExecute);
        DeclineCommand = ReactiveCommand.Create(DeclineExecute);
    }

    public ICommand AcceptCommand { get; }

    public ICommand DeclineCommand { get; }

    /// <summary>
    /// Subclasses override this; it is also the text spoken when the page is navigated to.
    /// </summary>
    public virtual string Title => string.Empty;

    /// <summary>
    /// The document, as HTML.
    /// </summary>
    public virtual string WebViewContent => string.Empty;

    /// <summary>
    /// The colour defaults are read from the current ColorTheme on each access, and a subclass can
    /// override any of them.
    /// </summary>
    public virtual string BackgroundColor => ColorTheme.GetBackgroundColor();

    public virtual string TextColor => ColorTheme.GetForegroundColor();

    public virtual string ButtonBackgroundColor => ColorTheme.GetBackgroundColor();

    public virtual string ButtonBorderColor => ColorTheme.GetForegroundColor();

    public virtual string WebviewBackgroundColor => ColorTheme.HexBackgroundColor();

    public virtual string WebViewBorderColor => ColorTheme.GetForegroundColor();

    public IEmbeddedWebView? EmbeddedWebView
    {
        get => _embeddedWebView;
        set => this.RaiseAndSetIfChanged(ref _embeddedWebView, value);
    }

    /// <summary>
    /// The page's text, read once the page has loaded.
    /// </summary>
    public string WebViewText
    {
        get => _webViewText;
        set => this.RaiseAndSetIfChanged(ref _webViewText, value);
    }

    /// <summary>
    /// The hooks from here to OnWebViewKeyDown stay null until the view assigns them when its
    /// DataContext becomes this view model, so callers must check them for null.
    /// </summary>
    public Action? DisplayNativeControl { get; set; }

    public Action? EnableAcceptButton { get; set; }

    public Action? FocusNext { get; set; }

    public Action? FocusPrevious { get; set; }

    public Action? FocusWebView { get; set; }

    public Func<Control?>? OverlayPositionAnchor { get; set; }

    /// <summary>
    /// Key presses made inside the page, raised again as key events for the view.
    /// </summary>
    public Action<KeyEventArgs>? OnWebViewKeyDown { get; set; }

    public virtual void OnNavigatedTo(NavigationContext navigationContext)
    {
        _navigationContext = navigationContext;
        // The announcement is discarded rather than awaited so navigation is not held up; the base
        // AnnounceAsync catches its own failures.
        _ = AnnounceNavigationAsync();
    }

    /// <summary>
    /// Returning true lets Prism reuse an existing instance for every navigation to this page
    /// instead of creating a new one.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public virtual void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    /// <summary>
    /// Keeps the page in the navigation journal, so GoBack from a later page can return here.
    /// </summary>
    public virtual bool PersistInHistory() => true;

    /// <summary>
    /// Empty by default; subclasses decide what Accept and Decline do.
    /// </summary>
    protected virtual void AcceptExecute()
    {
    }

    protected virtual void DeclineExecute()
    {
    }

    /// <summary>
    /// Goes back in the journal of the navigation that last reached this page.
    /// </summary>
    protected void GoBack() => _navigationContext?.NavigationService.Journal.GoBack();

    public virtual Task AnnounceControl(string text, TtsMessageTargetControl target) => AnnounceAsync(text, target);

    /// <summary>
    /// The parameters are unused here; the title is spoken with CancelCurrent, so it interrupts
    /// current speech rather than waiting behind it.
    /// </summary>
    protected virtual Task AnnounceNavigationAsync(NavigationType navigationType = NavigationType.ToRight, bool announceNewPage = false) =>
        AnnounceAsync(Title, TtsMessageTargetControl.Main, DebounceType.CancelCurrent);

    /// <summary>
    /// Builds the message and hands it to the string overload, so both overloads share its error
    /// handling.
    /// </summary>
    protected Task<bool> AnnounceAsync(TtsMessageBuilder message, TtsMessageTargetControl target = TtsMessageTargetControl.Main,
        DebounceType debounceType = DebounceType.Queue) => AnnounceAsync(message.Build(), target, debounceType);

    protected async Task<bool> AnnounceAsync(string text, TtsMessageTargetControl target = TtsMessageTargetControl.Main,
        DebounceType debounceType = DebounceType.Queue)
    {
        try
        {
            // Only CancelCurrent passes true to the client; Queue and any other debounce type pass
            // false.
            return await _ttsClient.SpeakAsync(text, target, debounceType == DebounceType.CancelCurrent);
        }
        catch (Exception ex)
        {
            // Failures are logged under the concrete subclass's name and reported as false, never
            // thrown to the caller.
            NLogger.Warn("Announcement failed", ex, source: GetType().Name);
            return false;
        }
    }
}
