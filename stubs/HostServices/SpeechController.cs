// Stand-in for the Windows speech engine: writes to the log what would be spoken.
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Prodigi.HostServices;

public sealed class SpeechController : ISpeechController
{
    public Task<bool> SpeakAsync(string text, bool cancelCurrent)
    {
        NLogger.Info($"Speech{(cancelCurrent ? " (interrupting)" : string.Empty)}: {text}", nameof(SpeechController));
        return Task.FromResult(true);
    }
}
