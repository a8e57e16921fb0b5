/*
 * Asynchronous access to settings, read and written as strings under a scope and key. It also
 * covers the list of pinned external applications, each identified by its launch path.
 */
using Zaltaria.Prodigi.ProdigiCommon.Data.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

public interface IProdigiSettingServiceClient
{
    Task<List<ExternalApplicationDAO>> GetPinnedExternalAppsAsync();

    Task AddPinnedAppAsync(ExternalApplicationDAO externalApp);

    Task DeletePinnedAppAsync(string launchPath);

    Task SwitchPinnedAppsAsync(string launchPathA, string launchPathB);

    Task<string?> GetSettingAsync(string scope, string key);

    Task SetSettingAsync(string scope, string key, string value);

    Task<Dictionary<string, string>> GetSettingsAsync(string scope);
}
