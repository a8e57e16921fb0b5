/*
 * Which control a speech message targets, main or secondary; the speech client sends it as its
 * integer value.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Tts.Enums;

public enum TtsMessageTargetControl
{
    Main,
    Secondary
}
