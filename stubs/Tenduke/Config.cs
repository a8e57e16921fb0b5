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
    // The public key that must have signed the ID token (RS256).
    RSA? SignerKey { get; set; }
}

public class AuthorizationCodeGrantConfig : IAuthorizationCodeGrantConfig
{
    public string AuthzUri { get; set; } = "";
    public string TokenUri { get; set; } = "";
    public string UserInfoUri { get; set; } = "";
    public string ClientID { get; set; } = "";
    public string? ClientSecret { get; set; }
    public string RedirectUri { get; set; } = "";
    public string Scope { get; set; } = "";
    public bool UsePkce { get; set; }
    public RSA? SignerKey { get; set; }
}
