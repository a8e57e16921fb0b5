/*
 * Contract for the hotkey service; it declares no members.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Service;

public interface IProdigiHotkeyService
{
}
