using Prism.Events;

namespace Zaltaria.Prodigi.ProdigiCommon.Events.Systems;

/// <summary>
/// The operating system wrote a new crash log entry.
/// </summary>
public sealed class EntryWrittenEvent : PubSubEvent;
