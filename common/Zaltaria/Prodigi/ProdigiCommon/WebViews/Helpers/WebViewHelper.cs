namespace Zaltaria.Prodigi.ProdigiCommon.WebViews.Helpers;

public static class WebViewHelper
{
    /// <summary>
    /// A local page styled with the background colour (white when none), into whose body a web view
    /// puts its content.
    /// </summary>
    public static Uri GetThemedUri(string? backgroundColor)
    {
        var color = backgroundColor ?? "#FFFFFF";
        var path = Path.Combine(Path.GetTempPath(), $"prodigi-themed-{color.TrimStart('#')}.html");
        File.WriteAllText(path, $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><style>body{{background:{color}}}</style></head><body>");
        return new Uri(path);
    }
}
