using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;

namespace Zaltaria.Prodigi.ProdigiCommon.Events.Foreground;

public sealed class ApplicationVisibilityChangedEvent : CrossApplicationEvent;
