// Stand-in for the 10Duke .NET client: the desktop client base (configuration, current authorization, computer id).
using System.Security.Cryptography;
using System.Text;

namespace Tenduke.Client.WinBase;

public abstract class BaseWinClient<TConfig> where TConfig : class
{
    public TConfig? OAuthConfig { get; set; }

    // Starts as an empty authorization (no error, no tokens): the launcher reads Error before any sign-in.
    public IAuthorizationInfo? Authorization { get; set; } = new NoAuthorization();

    public string ComputerId { get; } = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(MachineId())));

    public bool IsAuthorized() => Authorization is { Error: null, AccessTokenResponse: not null };

    private static string MachineId() =>
        File.Exists("/etc/machine-id") && File.ReadAllText("/etc/machine-id").Trim() is { Length: > 0 } id ? id : Environment.MachineName;

    private sealed class NoAuthorization : IAuthorizationInfo
    {
        public string? Error => null;
        public Authorization.AccessTokenResponse? AccessTokenResponse => null;
        public DateTime? Received => null;
    }
}
