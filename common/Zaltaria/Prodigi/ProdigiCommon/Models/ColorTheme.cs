namespace Zaltaria.Prodigi.ProdigiCommon.Models;

/// <summary>
/// Colours of the current colour theme.
/// </summary>
public static class ColorTheme
{
    public static string GetForegroundColor() => "#FFFFFF";

    public static string GetBackgroundColor() => "#000000";

    public static string GetMixedColor() => "#808080";

    public static string HexForegroundColor() => GetForegroundColor();

    public static string HexBackgroundColor() => GetBackgroundColor();
}
