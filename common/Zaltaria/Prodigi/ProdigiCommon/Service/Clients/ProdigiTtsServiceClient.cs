/*
 * Sends speech requests over the shared pipe channel; the target enum is sent as its integer
 * value, and the reply's Spoken flag is returned.
 */
using TtsServiceProto;
using Zaltaria.Prodigi.ProdigiCommon.Tts.Enums;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

public sealed class ProdigiTtsServiceClient : IProdigiTtsServiceClient
{
    private readonly GrpcTtsService.GrpcTtsServiceClient _client = new(PipeClient.Channel);

    public async Task<bool> SpeakAsync(string text, TtsMessageTargetControl target = TtsMessageTargetControl.Main, bool cancelCurrent = false) =>
        (await _client.SpeakAsync(new SpeakRequest { Text = text, Target = (int)target, CancelCurrent = cancelCurrent })).Spoken;
}
