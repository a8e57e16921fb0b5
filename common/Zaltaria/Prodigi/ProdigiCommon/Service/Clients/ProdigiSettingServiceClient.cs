/*
 * Implements setting and pinned-app storage as gRPC calls over the shared pipe channel,
 * translating between ExternalApplicationDAO and the ExternalApp message. App types cross the wire
 * as integers, cast to and from ExternalAppType, so both sides must keep the same enum numbering.
 */
using Google.Protobuf.WellKnownTypes;
using SettingsServiceProto;
using Zaltaria.Prodigi.ProdigiCommon.Data.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

public sealed class ProdigiSettingServiceClient : IProdigiSettingServiceClient
{
    private readonly GrpcSettingService.GrpcSettingServiceClient _client = new(PipeClient.Channel);

    /// <summary>
    /// Each wire app becomes a new DAO. An AppType number with no matching enum name is kept by the
    /// cast as that raw number.
    /// </summary>
    public async Task<List<ExternalApplicationDAO>> GetPinnedExternalAppsAsync() =>
        (await _client.GetPinnedExternalAppsAsync(new Empty())).Apps.Select(a => new ExternalApplicationDAO
        {
            AppName = a.AppName,
            IconPath = a.IconPath,
            LaunchPath = a.LaunchPath,
            AppType = (ExternalAppType)a.AppType
        }).ToList();

    public async Task AddPinnedAppAsync(ExternalApplicationDAO externalApp) =>
        await _client.AddPinnedAppAsync(new ExternalApp
        {
            AppName = externalApp.AppName,
            IconPath = externalApp.IconPath,
            LaunchPath = externalApp.LaunchPath,
            AppType = (int)externalApp.AppType
        });

    public async Task DeletePinnedAppAsync(string launchPath) =>
        await _client.DeletePinnedAppAsync(new AppId { LaunchPath = launchPath });

    public async Task SwitchPinnedAppsAsync(string launchPathA, string launchPathB) =>
        await _client.SwitchPinnedAppsAsync(new SwitchAppsRequest { LaunchPathA = launchPathA, LaunchPathB = launchPathB });

    public async Task<string?> GetSettingAsync(string scope, string key)
    {
        var setting = await _client.GetSettingAsync(new SettingRequest { Scope = scope, Key = key });
        // An empty key in the reply is taken to mean no such setting and yields null. Otherwise
        // the value is returned, and it may itself be empty.
        return setting.Key.Length == 0 ? null : setting.Value;
    }

    public async Task SetSettingAsync(string scope, string key, string value) =>
        await _client.SetSettingAsync(new SettingValue { Scope = scope, Key = key, Value = value });

    /// <summary>
    /// ToDictionary throws ArgumentException if the reply repeats a key.
    /// </summary>
    public async Task<Dictionary<string, string>> GetSettingsAsync(string scope) =>
        (await _client.GetSettingsAsync(new SettingRequest { Scope = scope })).Values.ToDictionary(v => v.Key, v => v.Value);
}
