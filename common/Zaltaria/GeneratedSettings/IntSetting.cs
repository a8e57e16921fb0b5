namespace Zaltaria.GeneratedSettings;

/// <summary>
/// A whole-number setting kept within its bounds.
/// </summary>
public sealed class IntSetting
{
    public required string Scope { get; init; }

    public required string Key { get; init; }

    public int MinValue { get; init; }

    public int MaxValue { get; init; }

    public int CurrentValue { get; set; }
}
