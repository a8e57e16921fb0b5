namespace Zaltaria.Prodigi.ProdigiCommon.Models;

/// <summary>
/// Colour of the current locator theme.
/// </summary>
public static class LocatorTheme
{
    public static string GetLocatorColor() => "#FFD700";
}
