// Stand-in for the 10Duke .NET client: OAuth 2.0 authorization code grant settings.
using System.Security.Cryptography;

namespace Tenduke.Client.Config;

public interface IAuthorizationCodeGrantConfig
{
    string AuthzUri { get; set; }
    string TokenUri { get; set; }
    string UserInfoUri { get; set; }
    string ClientID { get; set; }
    string? ClientSecret { get; set; }
    string RedirectUri { get; set; }
    string Scope { get; set; }
    bool UsePkce { get; set; }
    /// <summary>Public key that must have signed the ID token (RS256).</summary>
    RSA? SignerKey { get; set; }
}

public class AuthorizationCodeGrantConfig : IAuthorizationCodeGrantConfig
{
    public string AuthzUri { get; set; } = string.Empty;
    public string TokenUri { get; set; } = string.Empty;
    public string UserInfoUri { get; set; } = string.Empty;
    public string ClientID { get; set; } = string.Empty;
    public string? ClientSecret { get; set; }
    public string RedirectUri { get; set; } = string.Empty;
    public string Scope { get; set; } = string.Empty;
    public bool UsePkce { get; set; }
    public RSA? SignerKey { get; set; }
}
