using Avalonia.Controls;
using Avalonia.Input;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;

/// <summary>
/// Keeps keyboard focus in the application's main window.
/// </summary>
public sealed class ProdigiFocusDispatcher
{
    public static Window? MainWindow { get; set; }

    /// <summary>
    /// Gives the focus back to the element that had it last, else to the main window.
    /// </summary>
    public void RefocusActiveView(bool announce)
    {
        var focused = MainWindow?.FocusManager?.GetFocusedElement() as InputElement;
        (focused ?? MainWindow)?.Focus();
    }
}
