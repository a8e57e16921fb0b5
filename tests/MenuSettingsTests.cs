/*
 * Tests the settings menu's integer pickers through their view models: which items appear, how
 * steps change the system value, when the value is saved and which sounds play. MenuItem swaps in
 * a sound recorder while it resolves the menu, so each picker it returns keeps its own recorder.
 * Press acts as a button press does.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Configuration;
using Prism.Ioc;
using Prodigi.HostServices;
using Zaltaria.GeneratedSettings;
using Zaltaria.Prodigi.Launcher.ViewModels;
using Zaltaria.Prodigi.Launcher.Windows.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Prodigi.Tests;

public class MenuSettingsTests
{
    private sealed class RecordingSoundPlayer : ISoundPlayer
    {
        public List<PlayableSoundEffect> Played { get; } = [];

        public Task PlayDebounceAsync(PlayableSoundEffect soundEffect)
        {
            Played.Add(soundEffect);
            return Task.CompletedTask;
        }
    }

    private static (IntPickerMenuItemWindowsViewModel Item, RecordingSoundPlayer Sounds) MenuItem(string key)
    {
        var sounds = new RecordingSoundPlayer();
        // The recorder is registered before the menu is resolved so that the items get it; finally
        // puts the real player back for later resolutions.
        ContainerLocator.Current.Register<ISoundPlayer>(() => sounds);
        try
        {
            var items = ContainerLocator.Current.Resolve<MenuSettingsViewModel>().Items;
            // Single throws if the key is missing or repeated, and the cast throws if the matching
            // item is of another type.
            return ((IntPickerMenuItemWindowsViewModel)items.Single(i => i.Key == key), sounds);
        }
        finally
        {
            ContainerLocator.Current.Register<ISoundPlayer, SoundPlayer>();
        }
    }

    /// <summary>
    /// As a button does: the command runs only while it can execute.
    /// </summary>
    private static void Press(IntPickerMenuItemWindowsViewModel item, ControlAction action)
    {
        // Button 0 of the banner is Previous and button 1 is Next.
        var command = item.ButtonBanner.Buttons[action == ControlAction.Previous ? 0 : 1].Command;
        Assert.True(command.CanExecute(null));
        command.Execute(null);
    }

    [AvaloniaFact]
    public void LeavesOutTheSettingsTheSystemCannotChange()
    {
        var configuration = ContainerLocator.Current.Resolve<IConfiguration>();
        // With brightness not changeable, only the cursor size item is left; finally resets the
        // flag for the other tests.
        configuration["HostStandIns:BrightnessChangeable"] = "false";
        try
        {
            var items = ContainerLocator.Current.Resolve<MenuSettingsViewModel>().Items;
            Assert.Equal([Zaltaria.GeneratedMenu.MenuItemKeys.SETTING_cursor_size], items.Select(i => i.Key));
        }
        finally
        {
            configuration["HostStandIns:BrightnessChangeable"] = "true";
        }
    }

    [AvaloniaFact]
    public async Task QuickStepsSetTheSystemValueEachTimeThenOnlyTheLastIsSavedAndAtALimitOnlyTheBoundarySoundPlays()
    {
        TestApp.ShowShell();
        // A 300 ms window: a step that comes within it of the previous step replaces the pending
        // save.
        IntPickerMenuItemViewModel.DebounceDelay = TimeSpan.FromMilliseconds(300);
        var system = ContainerLocator.Current.Resolve<IOperatingSystemSettingsController>();
        var settings = ContainerLocator.Current.Resolve<IProdigiSettingServiceClient>();
        system.SetScreenBrightness(30);
        var (brightness, sounds) = MenuItem(Zaltaria.GeneratedMenu.MenuItemKeys.SETTING_screen_brightness);
        Assert.Equal("Screen brightness 30", brightness.Title);

        Press(brightness, ControlAction.Previous);
        // Previous raises the brightness here, from 30 to 40 and, 100 ms later, to 50, and sets
        // the system value each time.
        Assert.Equal(40, system.GetScreenBrightness());
        await Task.Delay(100);
        Press(brightness, ControlAction.Previous);
        Assert.Equal(50, system.GetScreenBrightness());
        var saved = new List<string>();
        // Polls the saved setting every 20 ms, up to 100 times, recording each read until one
        // shows 50.
        for (var i = 0; i < 100 && saved.LastOrDefault() != "50"; i++)
        {
            await Task.Delay(20);
            saved.Add(await settings.GetSettingAsync(SettingScope.SYSTEM, Settings.prodigi_screen_brightness));
        }

        // The first step is never saved: the second came within the delay.
        Assert.Equal("50", saved.Last());
        Assert.DoesNotContain("40", saved);
        Assert.Equal("Screen brightness 50", brightness.Title);

        system.SetCursorSize(1);
        var (cursor, cursorSounds) = MenuItem(Zaltaria.GeneratedMenu.MenuItemKeys.SETTING_cursor_size);
        Press(cursor, ControlAction.Next);
        await Task.Delay(100);
        Press(cursor, ControlAction.Next);
        // At the limit, Next leaves the cursor size at 1.
        Assert.Equal(1, system.GetCursorSize());
        // Each picker has its own recorder: brightness played two value sounds and cursor size
        // played two boundary sounds.
        Assert.Equal([PlayableSoundEffect.MenuLabelIntPickerValue, PlayableSoundEffect.MenuLabelIntPickerValue], sounds.Played);
        Assert.Equal([PlayableSoundEffect.BoundaryHit, PlayableSoundEffect.BoundaryHit], cursorSounds.Played);
    }
}
