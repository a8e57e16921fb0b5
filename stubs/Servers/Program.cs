// Stand-in servers program: parses the settings and runs StubServers until Ctrl+C.
using System.Security.Cryptography;
using Servers;

var settings = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (!args[i].StartsWith("--")) throw new ArgumentException("Expected --name value, got: " + args[i]);
    settings[args[i][2..]] = args[i + 1];
}
string Setting(string name, string fallback) => settings.GetValueOrDefault(name, fallback);

using RSA key = RSA.Create(2048);
if (settings.TryGetValue("key", out string? keyFile)) key.ImportFromPem(File.ReadAllText(keyFile));
if (settings.TryGetValue("public-key-out", out string? publicKeyFile)) File.WriteAllText(publicKeyFile, key.ExportSubjectPublicKeyInfoPem());

var options = new StubServerOptions
{
    CodeParam = Setting("code-param", "code"),
    ClientId = Setting("client-id", "prodigi-launcher"),
    UserId = Setting("user-id", "user-1"),
    UserEmail = Setting("user-email", "user@example.test")
};
string mailDir = Path.GetFullPath(Setting("mail-dir", "mail"));
await using StubServerHost host = StubServers.Start(Setting("urls", "http://127.0.0.1:5080"), key, mailDir, options);
Console.WriteLine($"Stand-in servers on {host.Address} (client id {options.ClientId}, code parameter {options.CodeParam}, " +
    $"mail in {mailDir}); Ctrl+C stops.");
await host.WaitForShutdownAsync();
