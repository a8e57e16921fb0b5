namespace Zaltaria.Prodigi.ProdigiCommon.Models;

/// <summary>
/// An installed engine library or voice: its variant and version.
/// </summary>
public sealed record InstalledComponent(string Variant, string VersionString);
