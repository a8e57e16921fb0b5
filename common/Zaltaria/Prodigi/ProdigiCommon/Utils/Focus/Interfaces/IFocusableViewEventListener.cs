namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Focus.Interfaces;

/// <summary>
/// A window that a view model tells about focus changes.
/// </summary>
public interface IFocusableViewEventListener
{
}
