namespace Zaltaria.Prodigi.Common.Models.Persistence;

/// <summary>
/// A crash reported by the operating system.
/// </summary>
public sealed class CrashLog
{
    public int Id { get; set; }

    public required string ApplicationName { get; set; }

    public DateTime TimeGenerated { get; set; }

    public string? Message { get; set; }
}
