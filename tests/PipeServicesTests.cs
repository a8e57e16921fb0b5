/*
 * Tests the launcher's event bus, settings service and database services from the outside, the
 * first two over the pipe channel another application would use. ReadBus opens a bus subscription
 * and fills a list from a background reader, so callers must lock that list. Received polls until
 * a condition holds. The bus test publishes events in both directions, then checks what reached
 * local subscribers and what the subscription saw.
 */
using Avalonia.Headless.XUnit;
using EventBusProto;
using Microsoft.Data.Sqlite;
using Prism.Events;
using Prism.Ioc;
using SettingsServiceProto;
using Zaltaria.Prodigi.Grpc.Generator;
using Zaltaria.Prodigi.Launcher.Service.Database;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Settings;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

namespace Prodigi.Tests;

/// <summary>
/// The launcher's services on the named pipe, reached as another application of the suite would.
/// </summary>
public class PipeServicesTests
{
    private static List<string> ReadBus(GrpcEventBusService.GrpcEventBusServiceClient bus, CancellationToken token)
    {
        var seen = new List<string>();
        var call = bus.Subscribe(new SubscribeRequest { Subscriber = "test" }, cancellationToken: token);
        _ = Task.Run(async () =>
        {
            while (await call.ResponseStream.MoveNext(token))
            {
                // Locks the list because the test reads it on another thread.
                lock (seen) seen.Add(call.ResponseStream.Current.EventId);
            }
        }, token);
        // Waits 300 ms so the subscription is in place before the test publishes anything.
        Thread.Sleep(300);
        return seen;
    }

    private static T Received<T>(Func<T?> read) where T : class
    {
        // Checks up to 50 times, 100 ms apart, about five seconds; after that the last read is
        // returned even if it is null.
        for (var i = 0; i < 50 && read() is null; i++) Thread.Sleep(100);
        return read()!;
    }

    [AvaloniaFact]
    public void ServesSettingsAndCarriesEventsBetweenTheApplicationsAndTheLauncher()
    {
        TestApp.ShowShell();
        var events = ContainerLocator.Current.Resolve<IEventAggregator>();
        var bus = new GrpcEventBusService.GrpcEventBusServiceClient(PipeClient.Channel);
        using var stop = new CancellationTokenSource();
        var seen = ReadBus(bus, stop.Token);
        var delivered = new List<string>();
        CrossApplicationEventPayload? windowMode = null;
        var ids = new[] { nameof(IsLauncherAuthorizedEvent), nameof(FeatureLockStateChangedEvent), nameof(RunOcrAsynchronouslyEvent) };
        events.GetEvent<IsLauncherAuthorizedEvent>().Subscribe(p => { lock (delivered) delivered.Add(p.EventId + p.Data); });
        events.GetEvent<FeatureLockStateChangedEvent>().Subscribe(p => { lock (delivered) delivered.Add(p.EventId + p.Data); });
        events.GetEvent<RunOcrAsynchronouslyEvent>().Subscribe(p => { lock (delivered) delivered.Add(p.EventId + p.Data); });
        events.GetEvent<WindowModeChangedEvent>().Subscribe(p => windowMode = p);

        foreach (var id in ids)
        {
            // Published as if sent by another application, each with data "1".
            bus.Publish(new CrossApplicationEventPayload { EventId = id, Data = "1", Sender = "Prodigi.Camera.Windows" });
        }

        events.GetEvent<ColorThemeChanged>().PublishCrossApplicationEvent("dark");
        var settings = new GrpcSettingService.GrpcSettingServiceClient(PipeClient.Channel);
        settings.SetSetting(new SettingValue { Scope = SettingScope.LAUNCHER, Key = "k", Value = "v" });

        // No window mode event was published, so this handler never ran.
        Assert.Null(windowMode);
        Assert.Equal("v", settings.GetSetting(new SettingRequest { Scope = SettingScope.LAUNCHER, Key = "k" }).Value);
        // Waits until the launcher's own event shows on the bus, then ends the subscription.
        Received(() => seen.Contains(nameof(ColorThemeChanged)) ? seen : null);
        stop.Cancel();
        // Waits until all three bus events have reached the local subscribers.
        Received(() => { lock (delivered) return delivered.Count >= ids.Length ? delivered : null; });
        lock (delivered)
        {
            // Each event from the bus is delivered locally once.
            Assert.Equal(ids.Select(id => id + "1"), delivered);
        }

        lock (seen)
        {
            // The launcher sends its own event once and sends nothing from the bus back to it.
            Assert.Equal(ids.Append(nameof(ColorThemeChanged)), seen);
        }
    }

    [AvaloniaFact]
    public void MigratesTheDatabaseDroppingTheLegacyTablesAndBacksItUpWithItsSidecars()
    {
        TestApp.ShowShell();
        using var db = new SqliteConnection($"Data Source={ProdigiConstants.DATABASE_PATH}");
        db.Open();
        using var command = db.CreateCommand();
        // Of the two names, only ExternalApplications is left; the remaining statements switch to
        // WAL journaling and write a row, so -wal and -shm files exist next to the database.
        command.CommandText = "SELECT group_concat(name) FROM sqlite_master WHERE name IN ('CategorySettings', 'ExternalApplications');"
                              + "PRAGMA journal_mode = WAL; CREATE TABLE IF NOT EXISTS Backup (Id INTEGER); INSERT INTO Backup VALUES (1);";
        Assert.Equal("ExternalApplications", command.ExecuteScalar());

        // The backup runs while this connection still holds the database open.
        ContainerLocator.Current.Resolve<IProdigiDbBackupService>().CreateDatabaseBackupWithDefaults();

        foreach (var suffix in new[] { "", "-wal", "-shm" })
        {
            var name = "ProdigiLauncher.db" + suffix;
            // The database and each sidecar file must be copied byte for byte into the Backup
            // subfolder.
            Assert.Equal(File.ReadAllBytes(ProdigiConstants.DATABASE_PATH + suffix),
                File.ReadAllBytes(Path.Combine(ProdigiConstants.DATABASE_FOLDER_PATH, "Backup", name)));
        }
    }
}
