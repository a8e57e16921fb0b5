/*
 * Forwards each Speak request to the speech controller and returns whether the controller reports
 * the text as spoken; CancelCurrent is passed through unchanged.
 */
using Grpc.Core;
using TtsServiceProto;
using Zaltaria.Prodigi.Common.Wrappers.Systems;

namespace Prodigi.Grpc.Service.Services;

/// <summary>
/// Speaks for every application of the suite.
/// </summary>
public sealed class TtsService(ISpeechController speechController) : GrpcTtsService.GrpcTtsServiceBase
{
    public override async Task<SpeakResponse> Speak(SpeakRequest request, ServerCallContext context) =>
        new() { Spoken = await speechController.SpeakAsync(request.Text, request.CancelCurrent) };
}
