using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.Common.Wrappers.Systems;

/// <summary>
/// The speech and text recognition engines installed on this computer, and the voices.
/// </summary>
public interface IEnginesInformationController
{
    IReadOnlyList<InstalledComponent> GetInstalledEngines();

    IReadOnlyList<InstalledComponent> GetInstalledVoices();
}
