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
        ContainerLocator.Current.Register<ISoundPlayer>(() => sounds);
        try
        {
            var items = ContainerLocator.Current.Resolve<MenuSettingsViewModel>().Items;
            return ((IntPickerMenuItemWindowsViewModel)items.Single(i => i.Key == key), sounds);
        }
        finally
        {
            ContainerLocator.Current.Register<ISoundPlayer, SoundPlayer>();
        }
    }

    private static Task Press(IntPickerMenuItemWindowsViewModel item, ControlAction action)
    {
        item.ButtonBanner.Buttons[action == ControlAction.Previous ? 0 : 1].Command.Execute(null);
        return Task.Delay(300);
    }

    [AvaloniaFact]
    public void LeavesOutTheSettingsTheSystemCannotChange()
    {
        var configuration = ContainerLocator.Current.Resolve<IConfiguration>();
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
    public async Task AStepSetsTheSystemValueAtOnceThenSavesItAndAtALimitOnlyTheBoundarySoundPlays()
    {
        TestApp.ShowShell();
        IntPickerMenuItemViewModel.DebounceDelay = TimeSpan.FromMilliseconds(10);
        var system = ContainerLocator.Current.Resolve<IOperatingSystemSettingsController>();
        system.SetScreenBrightness(50);
        var (brightness, sounds) = MenuItem(Zaltaria.GeneratedMenu.MenuItemKeys.SETTING_screen_brightness);
        Assert.Equal("Screen brightness 50", brightness.Title);

        await Press(brightness, ControlAction.Previous);
        Assert.Equal(60, system.GetScreenBrightness());
        Assert.Equal("Screen brightness 60", brightness.Title);
        string? saved = null;
        for (var i = 0; i < 50 && saved != "60"; i++)
        {
            await Task.Delay(100);
            saved = await ContainerLocator.Current.Resolve<IProdigiSettingServiceClient>().GetSettingAsync(SettingScope.SYSTEM, Settings.prodigi_screen_brightness);
        }

        Assert.Equal("60", saved);

        system.SetCursorSize(1);
        var (cursor, cursorSounds) = MenuItem(Zaltaria.GeneratedMenu.MenuItemKeys.SETTING_cursor_size);
        await Press(cursor, ControlAction.Next);
        Assert.Equal(1, system.GetCursorSize());
        Assert.Equal([PlayableSoundEffect.MenuLabelIntPickerValue], sounds.Played);
        Assert.Equal([PlayableSoundEffect.BoundaryHit], cursorSounds.Played);
    }
}
