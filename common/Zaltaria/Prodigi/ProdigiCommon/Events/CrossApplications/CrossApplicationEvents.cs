namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;

public sealed class LauncherShutdownEvent : CrossApplicationEvent;

public sealed class FactoryResetEvent : CrossApplicationEvent;

public sealed class ForceReconnectionEvent : CrossApplicationEvent;

public sealed class IsLauncherAuthorizedEvent : CrossApplicationEvent;

public sealed class RefreshFilesCarouselEvent : CrossApplicationEvent;

public sealed class TtsEngineErrorEvent : CrossApplicationEvent;

public sealed class FeatureLockStateChangedEvent : CrossApplicationEvent;

public sealed class WindowModeChangedEvent : CrossApplicationEvent;

public sealed class ExcludeFromWorkspaceWatcherEvent : CrossApplicationEvent;
