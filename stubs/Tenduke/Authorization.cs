// Stand-in for the 10Duke .NET client: authorization state and the authorization and token responses.
using System.Buffers.Text;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tenduke.Client.Authorization;

public class AuthorizationCodeGrantArgs
{
    public string State { get; set; } = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(16));
    public string? CodeVerifier { get; set; }

    public AuthorizationCodeGrantArgs WithNewCodeVerifier()
    {
        CodeVerifier = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        return this;
    }
}

public class AccessTokenResponse
{
    public string AccessToken { get; set; } = "";
    public string TokenType { get; set; } = "";
    public long ExpiresIn { get; set; }
    public string? RefreshToken { get; set; }
    public string? IdToken { get; set; }
    public JObject? IdTokenClaims { get; set; }
}

public abstract class Authorization<TConfig, TArgs> : IAuthorizationInfo where TArgs : AuthorizationCodeGrantArgs
{
    private static readonly JsonSerializerSettings JsonSettings = new() { DateParseHandling = DateParseHandling.None };

    public TConfig OAuthConfig { get; set; }
    public string? Error { get; set; }
    public AccessTokenResponse? AccessTokenResponse { get; protected set; }
    public DateTime? Received { get; protected set; }

    public abstract string AuthorizeSync(TArgs args);

    protected virtual void OnStarted()
    {
        Error = null;
        AccessTokenResponse = null;
        Received = null;
    }

    protected virtual void OnBeforeAuthorization(TArgs args, Uri authzUri) { }

    protected virtual void OnAfterAuthorization(TArgs args, Uri authzUri, NameValueCollection responseParameters) { }

    protected virtual void OnCancelled(TArgs args, Uri authzUri) => Error ??= "cancelled";

    protected virtual void OnFailed() => Error ??= "failed";

    // Checks state and error; returns the state, or empty on failure. Does not exchange the code.
    protected virtual string ReadAuthorizationResponse(TArgs args, NameValueCollection responseParameters)
    {
        string? state = responseParameters["state"], error = responseParameters["error"];
        if (state != args.State) Error = "invalid_state";
        else if (!string.IsNullOrEmpty(error)) Error = error;
        else return state ?? "";
        return "";
    }

    protected void ReadAccessTokenResponse(string response, RSA? signerKey)
    {
        JObject? json = null;
        try
        {
            json = JsonConvert.DeserializeObject<JObject>(response, JsonSettings);
        }
        catch (JsonException)
        {
        }
        if (json?["error"] is { } error)
        {
            Error = (string?)error;
            return;
        }
        string? accessToken = (string?)json?["access_token"];
        if (string.IsNullOrEmpty(accessToken))
        {
            Error = "invalid_response";
            return;
        }
        string? idToken = (string?)json!["id_token"];
        JObject? claims = null;
        if (idToken != null && (claims = VerifyIdToken(idToken, signerKey)) == null)
        {
            Error = "invalid_id_token";
            AccessTokenResponse = null;
            return;
        }
        AccessTokenResponse = new AccessTokenResponse
        {
            AccessToken = accessToken,
            TokenType = (string?)json["token_type"] ?? "",
            ExpiresIn = (long?)json["expires_in"] ?? 0,
            RefreshToken = (string?)json["refresh_token"],
            IdToken = idToken,
            IdTokenClaims = claims
        };
        Received = DateTime.UtcNow;
    }

    private static JObject? VerifyIdToken(string jwt, RSA? key)
    {
        string[] parts = jwt.Split('.');
        try
        {
            if (key == null || parts.Length != 3 || (string?)Decode(parts[0])["alg"] != "RS256") return null;
            byte[] signed = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
            if (!key.VerifyData(signed, Base64Url.DecodeFromChars(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) return null;
            JObject claims = Decode(parts[1]);
            long? exp = (long?)claims["exp"];
            return exp != null && DateTimeOffset.FromUnixTimeSeconds(exp.Value) <= DateTimeOffset.UtcNow ? null : claims;
        }
        catch (Exception ex) when (ex is FormatException or JsonException or CryptographicException or InvalidCastException or ArgumentException)
        {
            return null;
        }
    }

    private static JObject Decode(string part) =>
        JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(Base64Url.DecodeFromChars(part)), JsonSettings)!;
}
