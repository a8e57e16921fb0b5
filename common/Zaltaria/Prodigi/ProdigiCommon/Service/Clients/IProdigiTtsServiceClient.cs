/*
 * Asks a speech service to speak text on a target control, optionally cutting off current speech,
 * and reports whether it was spoken.
 */
using Zaltaria.Prodigi.ProdigiCommon.Tts.Enums;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

public interface IProdigiTtsServiceClient
{
    Task<bool> SpeakAsync(string text, TtsMessageTargetControl target = TtsMessageTargetControl.Main, bool cancelCurrent = false);
}
