namespace Zaltaria.Prodigi.ProdigiCommon.Constants;

public static class ProdigiConstants
{
    public const string PIPE_CHANNEL_NAME = "Prodigi.Launcher.Pipe";
    public const string PROMPT_APPLICATION_NAME = "Prodigi.Prompt";

    /// <summary>
    /// Read on every use, so the folder follows the user's local data folder.
    /// </summary>
    public static string DATABASE_FOLDER_PATH => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "Prodigi", "Database");

    public static string DATABASE_PATH => Path.Combine(DATABASE_FOLDER_PATH, "ProdigiLauncher.db");

    public static string GetApplicationProcessName(string application) => $"Prodigi.{application}.Windows";

    public static class Applications
    {
        public const string Camera = "Camera";
        public const string Locator = "Locator";
        public const string Documents = "Documents";
        public const string Office = "Office";
        public const string Books = "Books";
        public const string Builder = "Builder";
    }
}
