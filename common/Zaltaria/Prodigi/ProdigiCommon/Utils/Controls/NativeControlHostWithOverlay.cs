using Avalonia.Controls;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Controls;

/// <summary>
/// Hosts a native control; its Content is an overlay drawn over it, shown while the native control
/// is not ready.
/// </summary>
public class NativeControlHostWithOverlay : ContentControl
{
    public object? NativeControl { get; protected set; }

    /// <summary>
    /// The control whose place the native control takes on screen.
    /// </summary>
    public Control? PositionAnchor { get; set; }

    public void ShowOverlay(bool show)
    {
        if (Content is Control overlay)
        {
            overlay.IsVisible = show;
        }
    }
}
