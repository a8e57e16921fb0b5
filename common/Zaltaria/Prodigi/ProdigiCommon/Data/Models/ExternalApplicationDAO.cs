namespace Zaltaria.Prodigi.ProdigiCommon.Data.Models;

/// <summary>
/// An application pinned to the launcher; Position orders the pins.
/// </summary>
public sealed class ExternalApplicationDAO
{
    public int Id { get; set; }

    public string AppName { get; set; } = string.Empty;

    public string IconPath { get; set; } = string.Empty;

    public string LaunchPath { get; set; } = string.Empty;

    public ExternalAppType AppType { get; set; }

    public int Position { get; set; }
}
