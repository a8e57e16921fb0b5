namespace Zaltaria.GeneratedMenu;

public static class MenuItemKeys
{
    public const string SETTING_screen_brightness = "SETTING_screen_brightness";
    public const string SETTING_cursor_size = "SETTING_cursor_size";
}
