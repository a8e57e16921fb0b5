/*
 * Checks the crash-log, support-report and about-report services of the started shell, resolved
 * from the container, by what they leave on disk, in the database and in mail. Drop feeds a crash
 * log into the watched folder and returns the path its stored text copy should have, so the tests
 * poll for files. The mail steps first point the configuration at a local server, and the desktop
 * test swaps HOME for its run.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using Prism.Ioc;
using Prodigi.HostServices;
using Servers;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.Launcher.Service;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Data;
using Zaltaria.Prodigi.ProdigiCommon.Events;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Prodigi.Tests;

public class CrashLogsTests
{
    static T Get<T>() => ContainerLocator.Current.Resolve<T>();

    static string Logs => Get<ILocalApplicationData>().GetFolderPath(FolderType.Logs);

    /// <summary>
    /// One settings file name per scope, for example a scope s gives s.json; the zips are checked
    /// for each of them.
    /// </summary>
    static readonly string[] Scopes = SettingScope.ALL_SCOPES.Select(s => s + ".json").ToArray();

    static void Start()
    {
        // RunJobs runs the UI jobs queued so far, so the work started by showing the shell is done
        // before the test continues.
        TestApp.Shell!.Show();
        Dispatcher.UIThread.RunJobs();
    }

    static string Drop(string app)
    {
        // The log is written under a name without an extension and then renamed, so a .json file
        // only appears once its content is complete.
        var file = Path.Combine(OperatingSystemInformationController.CrashLogsFolder, app);
        File.WriteAllText(file, $"{{\"ApplicationName\":\"{app}\",\"TimeGenerated\":\"2026-03-01T10:20:30\",\"Message\":\"m\"}}");
        File.Move(file, file + ".json");
        // The stored copy is named after the app name plus TimeGenerated with its colons turned
        // into dots, so 10:20:30 gives 10.20.30, with .txt at the end.
        return Path.Combine(Logs, app + "-2026-03-01T10.20.30.txt");
    }

    [AvaloniaFact]
    public async Task StoresNewCrashLogsOnceAutomaticallyWithoutPromptOnesAndMailsThem()
    {
        Start();
        var flags = new List<bool>();
        Get<IEventAggregator>().GetEvent<CrashLogsDialogEvent>().Subscribe(flags.Add);
        var prompt = Drop("prodigi.prompt.Reader");
        await Task.Delay(500);
        var other = Drop("Other.App");
        // Waits up to about ten seconds, 100 polls of 100 ms, for the first dialog event.
        for (var i = 0; i < 100 && flags.Count == 0; i++) await Task.Delay(100);
        Assert.Equal([true], flags);
        Assert.False(File.Exists(prompt));

        var logs = Get<ILogsService>();
        // The manual check stores the prompt app's log, writing only its Message field, and
        // reports that it found logs; a second call finds none.
        Assert.True(await logs.CheckForCrashLogs());
        Assert.Equal([true, false], flags);
        Assert.Equal("m", File.ReadAllText(prompt));
        Assert.False(await logs.CheckForCrashLogs());

        // Logs written in quick succession start overlapping automatic checks; each is stored once.
        var apps = Enumerable.Range(1, 5).Select(i => $"Quick.App{i}").ToArray();
        var quick = apps.Select(Drop).ToArray();
        // Polls until every stored copy exists, then waits one more second so that overlapping
        // checks still running can finish before the rows are counted.
        for (var i = 0; i < 100 && !quick.All(File.Exists); i++) await Task.Delay(100);
        await Task.Delay(1000);
        Assert.All(apps, a => Assert.Equal(1, DataContext.With(db => db.CrashLogs.Count(c => c.ApplicationName == a))));

        var mail = Directory.CreateTempSubdirectory().FullName;
        // Port 0 lets the system pick a free port, and host.Address carries the chosen one; sent
        // mail is written as files under the mail folder.
        await using var host = StubServers.Start("http://127.0.0.1:0", RSA.Create(), mail);
        var config = Get<IConfiguration>();
        config["Graph:BaseUrl"] = host.Address + "/v1.0";
        Assert.True(await logs.SendLogsEmailAsync(false));
        string Mailed(string name) => Directory.GetFiles(mail, name, SearchOption.AllDirectories).Single();
        var message = JsonNode.Parse(File.ReadAllText(Mailed("message.json")))!["Message"]!;
        Assert.Equal(config["RecipientAddress"], (string?)message["toRecipients"]![0]!["emailAddress"]!["address"]);
        Assert.Equal(await Get<ISettingsExportService>().AboutSettingsInfoAsync(), (string?)message["body"]!["content"]);
        using var zip = ZipFile.OpenRead(Mailed(NLogger.MANUAL_USER_REPORT_FOLDER_NAME));
        Assert.All(Scopes.Concat([other, prompt]).Select(Path.GetFileName), n => Assert.NotNull(zip.GetEntry(n)));
        Assert.False(File.Exists(Path.Combine(Logs, NLogger.MANUAL_USER_REPORT_FOLDER_NAME)));

        // With an address the server refuses, the send returns false, and no report of the other
        // kind is left in the logs folder either.
        config["Graph:BaseUrl"] = host.Address + "/refused";
        Assert.False(await logs.SendLogsEmailAsync(true));
        Assert.False(File.Exists(Path.Combine(Logs, NLogger.CONSISTENT_USER_REPORT_FOLDER_NAME)));
    }

    [AvaloniaFact]
    public async Task SavesTheAboutReportAndTheSettingsOnTheDesktop()
    {
        Start();
        var home = Environment.GetEnvironmentVariable("HOME");
        var desktop = Directory.CreateDirectory(Path.Combine(TestApp.DataHome, "home", "Desktop"));
        // HOME now points at a folder inside the test data whose Desktop subfolder exists, so the
        // saved zip is looked for there.
        Environment.SetEnvironmentVariable("HOME", desktop.Parent!.FullName);
        try
        {
            var export = Get<ISettingsExportService>();
            Assert.True(await export.SaveSupportInformationsToDesktopAsync());
            using var zip = ZipFile.OpenRead(Path.Combine(desktop.FullName, $"{-955572300}"));
            Assert.All(Scopes, n => Assert.NotNull(zip.GetEntry(n)));
            var report = zip.Entries.Single(e => !Scopes.Contains(e.Name));
            Assert.Equal(await export.AboutSettingsInfoAsync(), new StreamReader(report.Open()).ReadToEnd());
        }
        finally
        {
            // HOME is restored even on failure, because environment variables outlive the test.
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    [AvaloniaFact]
    public async Task AboutReportListsSystemAuthorisedPackagesEnginesAndVoices()
    {
        Start();
        var apps = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WindowsApps");
        string[] packages = [$"{-955573052}Core_7.8_x", $"{-955571708}Opt_1.0_x"];
        var engines = EnginesInformationController.EnginesFolder;
        // Creates two package folders named as name_version_arch, each with an empty package.json,
        // and version files holding 2.5 for two engines and one voice.
        foreach (var file in packages.Select(p => $"{apps}/{p}/package.json").Concat([$"{engines}/Engines/{-955572397}.version", $"{engines}/Engines/{-955572315}.version", $"{engines}/Voices/Anna.version"]))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, file.EndsWith(".json") ? "{}" : "2.5");
        }

        var lines = (await Get<ISettingsExportService>().AboutSettingsInfoAsync()).Split(Environment.NewLine);
        Array.ForEach(packages, p => Directory.Delete($"{apps}/{p}", true));
        var os = Get<IOperatingSystemInformationController>();
        Assert.Contains($"{-955572439}{-955572448}{Get<ITendukeAuthClient>().GetSessionToken()}", lines);
        Assert.Contains($"{-955572474}{-955572996}{os.GetOperatingSystemInfo()}", lines);
        Assert.Contains($"{-955572453}{-955572996}{os.GetRAMInfo().ToString(true)}", lines);
        // The first package's line is its folder name up to the first underscore, then a space and
        // the version, so …Core_7.8_x gives …Core 7.8.
        Assert.Contains($"{-955573052}Core 7.8", lines);
        Assert.DoesNotContain(lines, l => l.StartsWith($"{-955571708}"));
        Assert.Contains("Text-to-speech engine version 2.5", lines);
        Assert.Contains("Text recognition engine version 2.5", lines);
        Assert.Contains($"Anna{-955572448}2.5", lines);
    }
}
