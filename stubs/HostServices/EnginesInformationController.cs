// Stand-in for the installed speech and text recognition engines and voices: each is a file
// "<variant>.version" holding its version, in the Engines or Voices folder under EnginesFolder.
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Prodigi.HostServices;

public sealed class EnginesInformationController : IEnginesInformationController
{
    public static string EnginesFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "Prodigi", "Engines");

    public IReadOnlyList<InstalledComponent> GetInstalledEngines() => Read("Engines");

    public IReadOnlyList<InstalledComponent> GetInstalledVoices() => Read("Voices");

    private static List<InstalledComponent> Read(string folder)
    {
        var path = Path.Combine(EnginesFolder, folder);
        return Directory.Exists(path)
            ? Directory.GetFiles(path, "*.version").Order()
                       .Select(f => new InstalledComponent(Path.GetFileNameWithoutExtension(f), File.ReadAllText(f).Trim())).ToList()
            : [];
    }
}
