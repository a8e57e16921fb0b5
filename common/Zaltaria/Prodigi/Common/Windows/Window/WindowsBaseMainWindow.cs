using Avalonia.Controls;
using Avalonia.Input;
using Zaltaria.Prodigi.ProdigiCommon.Gesture.Events;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Views;

namespace Zaltaria.Prodigi.Common.Windows.Window;

/// <summary>
/// Main window of the suite's applications on Windows.
/// </summary>
public class WindowsBaseMainWindow : Avalonia.Controls.Window
{
    protected readonly ProdigiFocusDispatcher _focusDispatcher = new();
    protected WindowControlsView? _controlsBanner;
    protected bool _allowHotkeyExecution;

    public WindowsBaseMainWindow()
    {
        ProdigiFocusDispatcher.MainWindow = this;
        KeyDown += (sender, e) => OnKeyDown(sender, e);
        SizeChanged += (_, e) => (DataContext as BaseMainWindowViewModel)?.WindowHeight = e.NewSize.Height;
    }

    /// <summary>
    /// Shows the window; the application calls it through this class so that windows can add to it.
    /// </summary>
    public new virtual void Show() => base.Show();

    protected virtual void OnActivated(object? sender, EventArgs e) => (DataContext as BaseMainWindowViewModel)?.WindowActivated();

    protected virtual void OnKeyDown(object? sender, KeyEventArgs e)
    {
    }

    protected virtual void OnTwoFingersTapEvent(object sender, ProdigiTwoFingersTapEventArgs e)
    {
    }
}
