namespace Zaltaria.Prodigi.ProdigiCommon.Data.Models;

/// <summary>
/// A setting's value, stored as text under its scope and key.
/// </summary>
public sealed class SettingValueDAO
{
    public int Id { get; set; }

    public string Scope { get; set; } = string.Empty;

    public string Key { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;
}
