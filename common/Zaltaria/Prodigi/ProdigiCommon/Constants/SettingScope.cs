namespace Zaltaria.Prodigi.ProdigiCommon.Constants;

public static class SettingScope
{
    public const string LAUNCHER = "Launcher";
    public const string SYSTEM = "System";
    public const string SPEECH = "Speech";

    public static readonly string[] ALL_SCOPES = [LAUNCHER, SYSTEM, SPEECH];
}
