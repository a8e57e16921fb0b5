// Stand-in for the Windows sound output: writes to the log which sound effect would be played.
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Prodigi.HostServices;

public sealed class SoundPlayer : ISoundPlayer
{
    public Task PlayDebounceAsync(PlayableSoundEffect soundEffect)
    {
        NLogger.Info($"Sound: {soundEffect}", nameof(SoundPlayer));
        return Task.CompletedTask;
    }
}
