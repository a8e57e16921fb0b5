using Avalonia.Controls;
using Avalonia.Media;

namespace Zaltaria.Prodigi.Launcher.Views.Overlay;

/// <summary>
/// Covers an agreement's web view with a progress ring until the page has loaded.
/// </summary>
public sealed class UserAgreementOverlayView : UserControl
{
    private readonly ProgressBar _progressRing = new() { IsIndeterminate = true };

    public UserAgreementOverlayView()
    {
        Content = _progressRing;
    }

    public IBrush? ProgressRingColor
    {
        get => _progressRing.Foreground;
        set => _progressRing.Foreground = value;
    }

    public IBrush? OverlayBackGroundColor
    {
        get => Background;
        set => Background = value;
    }
}
