using Zaltaria.GeneratedSettings;

namespace Zaltaria.Prodigi.ProdigiCommon.Models.Menu;

/// <summary>
/// A menu item that steps a whole-number setting by ValueIncrement.
/// </summary>
public sealed class IntPickerSettingMenuItem : BaseMenuItem
{
    public required IntSetting Setting { get; init; }

    public int ValueIncrement { get; init; } = 1;
}
