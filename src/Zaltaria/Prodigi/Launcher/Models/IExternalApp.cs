using Avalonia.Media.Imaging;

namespace Zaltaria.Prodigi.Launcher.Models;

/// <summary>
/// An application of the system that the launcher can show and pin.
/// </summary>
public interface IExternalApp : IDisposable
{
    string Id { get; }

    string Name { get; }

    Bitmap? Icon { get; set; }

    bool IsPinned { get; set; }
}
