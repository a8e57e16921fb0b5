using Prism.Events;

namespace Zaltaria.Prodigi.ProdigiCommon.Events;

/// <summary>
/// New crash logs were found; the payload tells whether the check was automatic.
/// </summary>
public sealed class CrashLogsDialogEvent : PubSubEvent<bool>;
