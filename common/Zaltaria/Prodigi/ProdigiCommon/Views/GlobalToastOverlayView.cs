using Avalonia.Controls;

namespace Zaltaria.Prodigi.ProdigiCommon.Views;

/// <summary>
/// Layer above the pages where toasts appear; it lets input through.
/// </summary>
public sealed class GlobalToastOverlayView : UserControl
{
    public GlobalToastOverlayView()
    {
        IsHitTestVisible = false;
    }
}
