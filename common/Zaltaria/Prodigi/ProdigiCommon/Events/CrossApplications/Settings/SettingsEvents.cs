namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Settings;

public sealed class CultureInfoChanged : CrossApplicationEvent;

public sealed class LocatorThemeChanged : CrossApplicationEvent;

public sealed class ColorThemeChanged : CrossApplicationEvent;

public sealed class ButtonBannerVisibilityChanged : CrossApplicationEvent;

public sealed class InterfaceModeChanged : CrossApplicationEvent;

public sealed class SpeechModeChangedEvent : CrossApplicationEvent;

public sealed class SoundChangedEvent : CrossApplicationEvent;

public sealed class SpeechRateChangedEvent : CrossApplicationEvent;
