namespace Zaltaria.GeneratedSettings;

/// <summary>
/// Keys of the settings.
/// </summary>
public static class Settings
{
    public const string prodigi_screen_brightness = "prodigi_screen_brightness";
    public const string prodigi_cursor_size = "prodigi_cursor_size";
}
