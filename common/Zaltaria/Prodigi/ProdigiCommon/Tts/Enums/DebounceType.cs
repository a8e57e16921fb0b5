/*
 * Two debounce modes for speech requests: queue, or cancel the current one.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Tts.Enums;

public enum DebounceType
{
    Queue,
    CancelCurrent
}
