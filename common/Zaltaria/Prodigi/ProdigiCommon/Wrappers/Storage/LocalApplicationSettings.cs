/*
 * Stores the settings as one JSON object in a file in the app's local data folder. Each get
 * re-reads the whole file and each set rewrites it; an absent file counts as an empty object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Storage;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Storage.Interfaces;

namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Storage;

/// <summary>
/// Keeps the values in settings.json in the application's local folder.
/// </summary>
public sealed class LocalApplicationSettings : ILocalApplicationSettings
{
    private static string FilePath => Path.Combine(ApplicationData.Current.LocalFolder.Path, "settings.json");

    public T? GetValue<T>(string key)
    {
        lock (this)
        {
            // A missing key reads as null and so gives the type's default.
            var value = Read()[key];
            return value is null ? default : value.ToObject<T>();
        }
    }

    public void SetValue<T>(string key, T value)
    {
        lock (this)
        {
            var settings = Read();
            // A null value is stored as JSON null, so the key stays in the file.
            settings[key] = value is null ? JValue.CreateNull() : JToken.FromObject(value);
            File.WriteAllText(FilePath, settings.ToString(Formatting.Indented));
        }
    }

    private static JObject Read() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
}
