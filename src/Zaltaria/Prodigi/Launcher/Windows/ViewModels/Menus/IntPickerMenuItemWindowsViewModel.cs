/*
 * Windows integer picker menu item. For the screen brightness and cursor size keys, it reads the
 * live operating system value when an item is assigned and writes each step back to the system at
 * once; other keys skip those system calls. Each step is clamped to the setting's range and plays
 * a sound for a change or for a boundary hit. A change then runs the debounced update and
 * announcement.
 */
using System;
using System.Threading.Tasks;
using Zaltaria.GeneratedSettings;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.ContextMenu.Factories;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons.Factory;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Windows;
using Prism.Events;
using ReactiveUI;
using static Zaltaria.GeneratedSettings.Settings;

namespace Zaltaria.Prodigi.Launcher.Windows.ViewModels.Menus;

public sealed class IntPickerMenuItemWindowsViewModel : IntPickerMenuItemViewModel
{
    private readonly IOperatingSystemSettingsController _operatingSystemSettingsController;

    public IntPickerMenuItemWindowsViewModel(
        Func<ReadableString> displayNameFunc,
        IProdigiSettingServiceClient prodigiSettingServiceClient,
        IOperatingSystemSettingsController operatingSystemSettingsController,
        IContextMenuItemFactory contextMenuItemFactory,
        IEventAggregator eventAggregator,
        IProdigiTtsServiceClient ttsServiceClient,
        ISoundPlayer soundPlayer,
        IProdigiButtonFactory prodigiButtonFactory)
        : base(
            displayNameFunc, prodigiSettingServiceClient, contextMenuItemFactory, eventAggregator,
            ttsServiceClient, soundPlayer, prodigiButtonFactory)
    {
        _operatingSystemSettingsController = operatingSystemSettingsController;
    }

    public override ProdigiCommon.Models.Menu.IntPickerSettingMenuItem? IntPickerSettingMenuItem
    {
        get => _intPickerSettingMenuItem;
        set
        {
            _intPickerSettingMenuItem = value;
            InitButtonBanner();

            // The stored value is replaced with the one read from the system, so the picker opens
            // on the current OS value rather than the saved one. Esc handling is turned on only
            // for these two keys.
            if (_intPickerSettingMenuItem?.Setting.Key == prodigi_screen_brightness)
            {
                _intPickerSettingMenuItem.Setting.CurrentValue = _operatingSystemSettingsController.GetScreenBrightness();
                BannerValue = _intPickerSettingMenuItem.Setting.CurrentValue;
                IsEscKeyHandled = true;
            }

            if (_intPickerSettingMenuItem?.Setting.Key == prodigi_cursor_size)
            {
                _intPickerSettingMenuItem.Setting.CurrentValue = _operatingSystemSettingsController.GetCursorSize();
                BannerValue = _intPickerSettingMenuItem.Setting.CurrentValue;
                IsEscKeyHandled = true;
            }

            // Both notifications are raised on every assignment, including null, so bindings
            // refresh even when neither branch ran.
            this.RaisePropertyChanged(nameof(IsEscKeyHandled));
            this.RaisePropertyChanged(nameof(BannerValue));
        }
    }

    public override string Title
    {
        get
        {
            if (_intPickerSettingMenuItem != null)
            {
                // Reading Title also updates CurrentValueString. For example, a name "Size" with
                // value 3 gives "Size 3", and with no item the title is empty.
                CurrentValueString = _intPickerSettingMenuItem.Setting.CurrentValue.ToString();
                return string.Join(' ', _intPickerSettingMenuItem.GetDisplayName().DisplayString, CurrentValueString.DisplayString);
            }

            return string.Empty;
        }
    }

    protected override async Task UpdateValueAsync(ControlAction action)
    {
        if (_intPickerSettingMenuItem is null || action == ControlAction.None)
            return;

        var setting = _intPickerSettingMenuItem.Setting;
        var increment = _intPickerSettingMenuItem.ValueIncrement;
        var prevValue = _intPickerSettingMenuItem.Setting.CurrentValue;

        // Next lowers the value and Previous raises it by ValueIncrement, clamped to the range.
        // With MinValue 0, increment 10 and value 5, Next gives max(0, -5) = 0. Any other action
        // leaves the value unchanged.
        if (action == ControlAction.Next)
            _intPickerSettingMenuItem.Setting.CurrentValue = Math.Max(setting.MinValue, setting.CurrentValue - increment);
        else if (action == ControlAction.Previous)
            _intPickerSettingMenuItem.Setting.CurrentValue = Math.Min(setting.MaxValue, setting.CurrentValue + increment);

        // Update system setting in real time based on menu item with a custom action item
        if (_intPickerSettingMenuItem.Setting.Key == prodigi_screen_brightness)
            _operatingSystemSettingsController.SetScreenBrightness(setting.CurrentValue);

        // The system write happens before the change check, so these keys are pushed to the OS
        // even when a clamped step did not move the value.
        if (_intPickerSettingMenuItem.Setting.Key == prodigi_cursor_size)
            _operatingSystemSettingsController.SetCursorSize(setting.CurrentValue);

        var currValue = _intPickerSettingMenuItem.Setting.CurrentValue;
        // Comparing against the value captured before the step tells a real change from a clamped
        // no-op.
        if (prevValue != currValue)
        {
            BannerValue = setting.CurrentValue;
            _soundPlayer.PlayDebounceAsync(PlayableSoundEffect.MenuLabelIntPickerValue);
            NLogger.Trace($"[{action}] [{nameof(IntPickerMenuItemWindowsViewModel)}]: Increment " +
                          $"{setting.Key} value by {increment}", nameof(UpdateValueAsync));

            try
            {
                // Errors from the debounced update are logged as warnings and not rethrown, and
                // the new value stays set.
                await DebounceUpdateAndAnnounceAsync();
            }
            catch (Exception e)
            {
                NLogger.Warn($"{nameof(IntPickerMenuItemWindowsViewModel)} - DebounceUpdateAndAnnounceAsync error for key: {setting.Key}", e, 2, nameof(UpdateValueAsync));
            }
        }
        else
        {
            // This runs when the step was clamped at a bound or when the action was neither Next
            // nor Previous.
            _soundPlayer.PlayDebounceAsync(PlayableSoundEffect.BoundaryHit);
        }
    }
}
