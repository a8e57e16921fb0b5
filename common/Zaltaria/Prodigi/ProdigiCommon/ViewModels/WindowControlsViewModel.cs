using ReactiveUI;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels;

/// <summary>
/// State shared with the window controls; the buttons act on their own window.
/// </summary>
public sealed class WindowControlsViewModel : ReactiveObject
{
}
