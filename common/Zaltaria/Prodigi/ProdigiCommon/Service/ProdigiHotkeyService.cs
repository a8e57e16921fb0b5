namespace Zaltaria.Prodigi.ProdigiCommon.Service;

/// <summary>
/// The launcher registers no global hotkey.
/// </summary>
public sealed class ProdigiHotkeyService : IProdigiHotkeyService
{
}
