using Zaltaria.GeneratedSettings;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Models.Menu;

namespace Zaltaria.GeneratedMenu;

/// <summary>
/// The items of the launcher's settings menu.
/// </summary>
public static class LauncherSettingsMenu
{
    public static IReadOnlyList<BaseMenuItem> CreateItems() =>
    [
        new IntPickerSettingMenuItem
        {
            Key = MenuItemKeys.SETTING_screen_brightness,
            DisplayName = "Screen brightness",
            Setting = new IntSetting { Scope = SettingScope.SYSTEM, Key = Settings.prodigi_screen_brightness, MinValue = 0, MaxValue = 100, CurrentValue = 50 },
            ValueIncrement = 10
        },
        new IntPickerSettingMenuItem
        {
            Key = MenuItemKeys.SETTING_cursor_size,
            DisplayName = "Cursor size",
            Setting = new IntSetting { Scope = SettingScope.SYSTEM, Key = Settings.prodigi_cursor_size, MinValue = 1, MaxValue = 15, CurrentValue = 1 },
            ValueIncrement = 1
        }
    ];
}
