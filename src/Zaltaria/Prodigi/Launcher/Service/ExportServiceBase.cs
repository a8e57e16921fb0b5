using Newtonsoft.Json;
using Zaltaria.Prodigi.ProdigiCommon.Data;

namespace Zaltaria.Prodigi.Launcher.Service;

/// <summary>
/// Writes settings into report folders.
/// </summary>
public abstract class ExportServiceBase
{
    /// <summary>
    /// Writes the setting values of the scope to "scope.json" in the folder.
    /// </summary>
    protected void SaveSettingsToFile(string scope, string folder)
    {
        var values = DataContext.With(db => db.SettingValues.Where(s => s.Scope == scope).ToDictionary(s => s.Key, s => s.Value));
        File.WriteAllText(Path.Combine(folder, $"{scope}.json"), JsonConvert.SerializeObject(values, Formatting.Indented));
    }
}
