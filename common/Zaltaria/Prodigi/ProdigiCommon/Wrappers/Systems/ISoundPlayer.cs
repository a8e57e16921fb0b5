/*
 * Plays one of the program's sound effects and returns a task.
 */
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

public interface ISoundPlayer
{
    Task PlayDebounceAsync(PlayableSoundEffect soundEffect);
}
