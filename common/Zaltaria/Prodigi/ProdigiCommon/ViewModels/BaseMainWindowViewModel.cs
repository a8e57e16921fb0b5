/*
 * Bindable main-window state. The window starts maximized, with a minimum size of 640 by 480.
 * Window state, height and logo raise change notices. Padding, minimums and visibility flags are
 * set only by subclasses and raise none. WindowActivated forwards to a virtual hook that does
 * nothing unless overridden.
 */
using Avalonia;
using Avalonia.Controls;
using ReactiveUI;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels;

/// <summary>
/// State of an application's main window.
/// </summary>
public abstract class BaseMainWindowViewModel : ReactiveObject
{
    private WindowState _windowState = WindowState.Maximized;
    private double _windowHeight;
    private string? _logo;

    public WindowState WindowState
    {
        get => _windowState;
        set => this.RaiseAndSetIfChanged(ref _windowState, value);
    }

    public Thickness WindowPadding { get; protected set; }

    public double WindowMinHeight { get; protected set; } = 480;

    public double WindowMinWidth { get; protected set; } = 640;

    public double WindowHeight
    {
        get => _windowHeight;
        set => this.RaiseAndSetIfChanged(ref _windowHeight, value);
    }

    public string? Logo
    {
        get => _logo;
        set => this.RaiseAndSetIfChanged(ref _logo, value);
    }

    public bool IsLogoVisible { get; protected set; } = true;

    public bool IsWindowControlsVisible { get; protected set; } = true;

    public void WindowActivated() => OnWindowActivated();

    protected virtual void OnWindowActivated()
    {
    }
}
