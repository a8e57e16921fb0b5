namespace Zaltaria.Prodigi.ProdigiCommon.Models;

/// <summary>
/// An installed package, by name and version.
/// </summary>
public sealed record ProdigiPackage(string Name, string Version);
