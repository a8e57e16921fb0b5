// Stand-in for the 10Duke .NET client: the desktop client base (configuration, current authorization, computer id).
using System.Security.Cryptography;
using System.Text;

namespace Tenduke.Client.WinBase;

public abstract class BaseWinClient<TConfig> where TConfig : class
{
    private string? computerId;

    public TConfig? OAuthConfig { get; set; }

    /// <summary>The last authorization; starts as an empty one (no error, no tokens).</summary>
    public IAuthorizationInfo? Authorization { get; set; } = new NoAuthorization();

    /// <summary>Stable id of this machine: SHA-256 hex of /etc/machine-id, else of the machine name.</summary>
    public string ComputerId => computerId ??= Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(ReadMachineId())));

    public bool IsAuthorized() => Authorization is { Error: null, AccessTokenResponse: not null };

    private static string ReadMachineId()
    {
        try
        {
            string id = File.ReadAllText("/etc/machine-id").Trim();
            if (id.Length > 0) return id;
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        return Environment.MachineName;
    }

    private sealed class NoAuthorization : IAuthorizationInfo
    {
        public string? Error => null;
        public Authorization.AccessTokenResponse? AccessTokenResponse => null;
        public DateTime? Received => null;
    }
}
