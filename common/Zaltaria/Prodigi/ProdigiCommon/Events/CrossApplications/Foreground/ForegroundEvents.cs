namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Foreground;

public sealed class CameraForegroundEvent : CrossApplicationEvent;

public sealed class ApplicationIsLaunchedEvent : CrossApplicationEvent;
