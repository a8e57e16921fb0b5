/*
 * Serves the settings and the pinned applications from the launcher's database through
 * DataContext.With, which hands each callback a db object and returns the callback's result.
 * Pinned applications are identified by launch path and ordered by Position. Settings are
 * identified by scope and key. Every call finishes synchronously and wraps its result in a
 * completed task.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using SettingsServiceProto;
using Zaltaria.Prodigi.ProdigiCommon.Data;
using Zaltaria.Prodigi.ProdigiCommon.Data.Models;

namespace Prodigi.Grpc.Service.Services;

/// <summary>
/// The suite's settings and pinned applications, kept in the launcher's database.
/// </summary>
public sealed class SettingService : GrpcSettingService.GrpcSettingServiceBase
{
    /// <summary>
    /// It is static, so SetSetting is serialised across all SettingService instances, which the
    /// container creates on each resolve.
    /// </summary>
    private static readonly object SetSettingLock = new();

    public override Task<ExternalApps> GetPinnedExternalApps(Empty request, ServerCallContext context)
    {
        var apps = new ExternalApps();
        // AsEnumerable builds the protobuf objects in memory after the ordered query runs; AppType
        // is sent as its integer value.
        DataContext.With(db => apps.Apps.AddRange(db.ExternalApplications.OrderBy(a => a.Position).AsEnumerable()
            .Select(a => new ExternalApp { AppName = a.AppName, IconPath = a.IconPath, LaunchPath = a.LaunchPath, AppType = (int)a.AppType })));
        return Task.FromResult(apps);
    }

    /// <summary>
    /// Pins the application after the others; pinning it again updates it in place.
    /// </summary>
    public override Task<Empty> AddPinnedApp(ExternalApp request, ServerCallContext context)
    {
        DataContext.With(db =>
        {
            // Matching is by launch path only, so a new name or icon under the same path updates
            // the existing row.
            var app = db.ExternalApplications.FirstOrDefault(a => a.LaunchPath == request.LaunchPath);
            if (app is null)
            {
                // The new row goes one past the current maximum, or to 0 on an empty table through
                // DefaultIfEmpty(-1). Example: positions 0, 1 and 4 give 5.
                app = new ExternalApplicationDAO { Position = db.ExternalApplications.Select(a => a.Position).AsEnumerable().DefaultIfEmpty(-1).Max() + 1 };
                db.ExternalApplications.Add(app);
            }

            app.AppName = request.AppName;
            app.IconPath = request.IconPath;
            app.LaunchPath = request.LaunchPath;
            app.AppType = (ExternalAppType)request.AppType;
            db.SaveChanges();
        });
        return Task.FromResult(new Empty());
    }

    public override Task<Empty> DeletePinnedApp(AppId request, ServerCallContext context)
    {
        DataContext.With(db =>
        {
            // Removes every row with that launch path; an unknown path removes nothing and is not
            // an error.
            db.ExternalApplications.RemoveRange(db.ExternalApplications.Where(a => a.LaunchPath == request.LaunchPath));
            db.SaveChanges();
        });
        return Task.FromResult(new Empty());
    }

    public override Task<Empty> SwitchPinnedApps(SwitchAppsRequest request, ServerCallContext context)
    {
        DataContext.With(db =>
        {
            var a = db.ExternalApplications.FirstOrDefault(x => x.LaunchPath == request.LaunchPathA);
            var b = db.ExternalApplications.FirstOrDefault(x => x.LaunchPath == request.LaunchPathB);
            // If either path is not pinned, nothing changes and the call still succeeds.
            if (a is not null && b is not null)
            {
                (a.Position, b.Position) = (b.Position, a.Position);
                db.SaveChanges();
            }
        });
        return Task.FromResult(new Empty());
    }

    /// <summary>
    /// The setting's value; an empty reply when it was never set.
    /// </summary>
    public override Task<SettingValue> GetSetting(SettingRequest request, ServerCallContext context) =>
        Task.FromResult(DataContext.With(db => db.SettingValues.FirstOrDefault(s => s.Scope == request.Scope && s.Key == request.Key)) is { } value
            ? new SettingValue { Scope = value.Scope, Key = value.Key, Value = value.Value }
            : new SettingValue());

    /// <summary>
    /// Calls that overlap are taken one at a time, so a setting keeps a single row.
    /// </summary>
    public override Task<Empty> SetSetting(SettingValue request, ServerCallContext context)
    {
        lock (SetSettingLock) DataContext.With(db =>
        {
            var value = db.SettingValues.FirstOrDefault(s => s.Scope == request.Scope && s.Key == request.Key);
            if (value is null)
            {
                // Assigning inside Add lets a new row and an existing row share the value update
                // below.
                db.SettingValues.Add(value = new SettingValueDAO { Scope = request.Scope, Key = request.Key });
            }

            value.Value = request.Value;
            db.SaveChanges();
        });
        return Task.FromResult(new Empty());
    }

    public override Task<SettingValues> GetSettings(SettingRequest request, ServerCallContext context)
    {
        var values = new SettingValues();
        // Returns every key in the scope; an unknown scope gives an empty list.
        DataContext.With(db => values.Values.AddRange(db.SettingValues.Where(s => s.Scope == request.Scope).AsEnumerable()
            .Select(s => new SettingValue { Scope = s.Scope, Key = s.Key, Value = s.Value })));
        return Task.FromResult(values);
    }
}
