namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web.Enum;

/// <summary>
/// Messages a page posts to its web view.
/// </summary>
public enum WebMessage
{
    AcceptButtonFocusReceived,
    FocusNext,
    FocusPrevious,
    FocusWebView,
    Close,
    Cancel,
    Complete
}
