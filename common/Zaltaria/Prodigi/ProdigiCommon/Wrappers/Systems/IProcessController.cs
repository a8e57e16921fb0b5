/*
 * Detects a second running instance and brings the current window to the front.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

public interface IProcessController
{
    bool IsAlreadyRunning();

    void ForceCurrentWindowToForeground();
}
