/*
 * Builds three buttons in a row that minimize, toggle maximize and close the window hosting the
 * control. The window is found when a button is clicked. Resize scales all three buttons from the
 * 32-unit base size.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Zaltaria.Prodigi.ProdigiCommon.Views.Enums;

namespace Zaltaria.Prodigi.ProdigiCommon.Views;

/// <summary>
/// Minimize, maximize and close buttons of a window without system chrome.
/// </summary>
public sealed class WindowControlsView : UserControl
{
    private const double BaseButtonSize = 32;

    public WindowControlsView()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(CreateButton("_", w => w.WindowState = WindowState.Minimized));
        // A maximized window goes back to Normal; any other state, minimized included, becomes
        // Maximized.
        panel.Children.Add(CreateButton("□", w => w.WindowState = w.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized));
        panel.Children.Add(CreateButton("×", w => w.Close()));
        Content = panel;
    }

    /// <summary>
    /// Sizes the buttons at the given percentage of their base size.
    /// </summary>
    public void Resize(Grid rootGrid, ControlOwnerType ownerType, double percentage)
    {
        // Example: percentage 150 gives 32 × 150 / 100 = 48 units a side.
        var size = BaseButtonSize * percentage / 100d;
        foreach (var button in ((StackPanel)Content!).Children)
        {
            button.Width = button.Height = size;
        }
    }

    private Button CreateButton(string text, Action<Window> action)
    {
        var button = new Button { Content = text, Width = BaseButtonSize, Height = BaseButtonSize };
        button.Click += (_, _) =>
        {
            // The window is looked up at click time, so a control that is not attached, or is
            // hosted outside a Window, does nothing.
            if (TopLevel.GetTopLevel(this) is Window window)
            {
                action(window);
            }
        };
        return button;
    }
}
