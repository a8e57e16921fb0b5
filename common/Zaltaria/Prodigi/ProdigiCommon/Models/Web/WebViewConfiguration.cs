/*
 * Options for a web view: whether to clear cookies and hide the default context menu, optional
 * color strings for the page text, background and scroll bar parts, and the network quality.
 */
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;

namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web;

public sealed class WebViewConfiguration
{
    public bool ClearCookies { get; set; }

    public bool DisableDefaultContextMenu { get; set; }

    public string? DefaultBackgroundColor { get; set; }

    public string? DefaultTextColor { get; set; }

    public string? ScrollBarForegroundColor { get; set; }

    public string? ScrollBarBackgroundColor { get; set; }

    public string? ScrollBarThumbColor { get; set; }

    public NetworkQuality NetworkQuality { get; set; }
}
