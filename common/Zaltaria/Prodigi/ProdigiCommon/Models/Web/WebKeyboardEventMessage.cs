namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web;

/// <summary>
/// A key press inside a page, as its script posts it.
/// </summary>
public sealed class WebKeyboardEventMessage
{
    public required string Key { get; set; }

    public bool CtrlKey { get; set; }

    public bool ShiftKey { get; set; }

    public bool AltKey { get; set; }
}
