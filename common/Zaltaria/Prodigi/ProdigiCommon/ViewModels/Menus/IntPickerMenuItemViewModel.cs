/*
 * Base for menu items that change an integer setting step by step. Subclasses supply the setting
 * item and UpdateValueAsync. InitButtonBanner binds UpdateValueAsync to Previous and Next buttons.
 * DebounceUpdateAndAnnounceAsync reads the setting's current value, so it must run after the value
 * changes and after _intPickerSettingMenuItem is set.
 */
using Prism.Events;
using ReactiveUI;
using Zaltaria.Prodigi.ProdigiCommon.ContextMenu.Factories;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Menu;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons.Factory;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;

/// <summary>
/// A menu item whose banner buttons step a whole-number setting; the new value is saved and spoken
/// once the steps pause.
/// </summary>
public abstract class IntPickerMenuItemViewModel : AbstractMenuItemViewModel
{
    /// <summary>
    /// Static, so changing it changes the wait for every picker at once.
    /// </summary>
    public static TimeSpan DebounceDelay { get; set; } = TimeSpan.FromMilliseconds(300);

    protected readonly IProdigiSettingServiceClient _settingServiceClient;
    protected readonly IProdigiTtsServiceClient _ttsServiceClient;
    protected readonly ISoundPlayer _soundPlayer;
    protected readonly IProdigiButtonFactory _buttonFactory;
    /// <summary>
    /// Must be set before a debounced save runs, which dereferences it without a check.
    /// </summary>
    protected IntPickerSettingMenuItem? _intPickerSettingMenuItem;

    private int? _bannerValue;
    private bool _isEscKeyHandled;
    /// <summary>
    /// The pending wait. Each new call cancels it and replaces it, so only the newest call gets
    /// past the delay.
    /// </summary>
    private CancellationTokenSource? _debounce;

    protected IntPickerMenuItemViewModel(Func<ReadableString> displayNameFunc, IProdigiSettingServiceClient settingServiceClient,
        IContextMenuItemFactory contextMenuItemFactory, IEventAggregator eventAggregator, IProdigiTtsServiceClient ttsServiceClient,
        ISoundPlayer soundPlayer, IProdigiButtonFactory buttonFactory)
    {
        _settingServiceClient = settingServiceClient;
        _ttsServiceClient = ttsServiceClient;
        _soundPlayer = soundPlayer;
        _buttonFactory = buttonFactory;
    }

    public abstract IntPickerSettingMenuItem? IntPickerSettingMenuItem { get; set; }

    public ReadableString CurrentValueString { get; protected set; } = string.Empty;

    public int? BannerValue
    {
        get => _bannerValue;
        set => this.RaiseAndSetIfChanged(ref _bannerValue, value);
    }

    public bool IsEscKeyHandled
    {
        get => _isEscKeyHandled;
        set => this.RaiseAndSetIfChanged(ref _isEscKeyHandled, value);
    }

    public ButtonBannerViewModel ButtonBanner { get; } = new();

    /// <summary>
    /// Puts the Previous and Next buttons of this picker in its banner.
    /// </summary>
    protected void InitButtonBanner()
    {
        // Clearing first lets the banner be built again without duplicating the two buttons.
        ButtonBanner.Buttons.Clear();
        ButtonBanner.Buttons.Add(_buttonFactory.Create(nameof(ControlAction.Previous), () => UpdateValueAsync(ControlAction.Previous)));
        ButtonBanner.Buttons.Add(_buttonFactory.Create(nameof(ControlAction.Next), () => UpdateValueAsync(ControlAction.Next)));
        // Null while no setting item is set.
        BannerValue = _intPickerSettingMenuItem?.Setting.CurrentValue;
    }

    protected abstract Task UpdateValueAsync(ControlAction action);

    /// <summary>
    /// Waits for the steps to pause; only the last of a quick series saves the value and speaks it.
    /// </summary>
    protected async Task DebounceUpdateAndAnnounceAsync()
    {
        // Example with the 300 ms delay: presses at 0, 100 and 200 ms each cancel the wait before
        // them. Only the third wait completes, at 500 ms, and saves once.
        _debounce?.Cancel();
        // The local copy is what is awaited, so a later call replacing _debounce does not change
        // the token this call watches.
        var debounce = _debounce = new CancellationTokenSource();
        try
        {
            await Task.Delay(DebounceDelay, debounce.Token);
        }
        catch (TaskCanceledException)
        {
            // A cancelled wait means a newer step took over, so this call saves nothing.
            return;
        }

        var setting = _intPickerSettingMenuItem!.Setting;
        // Saved as the integer's string under the setting's scope and key. A failing save throws
        // before the title refresh and speech.
        await _settingServiceClient.SetSettingAsync(setting.Scope, setting.Key, setting.CurrentValue.ToString());
        // Tells bindings to re-read Title, which a subclass may derive from the new value.
        this.RaisePropertyChanged(nameof(Title));
        // cancelCurrent cuts off speech still playing, such as an earlier value.
        await _ttsServiceClient.SpeakAsync(setting.CurrentValue.ToString(), cancelCurrent: true);
    }
}
