// Stand-in for the 10Duke .NET client: authorization state, the authorization response and the token response (RS256 ID token check).
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tenduke.Client.Util;

namespace Tenduke.Client
{
    /// <summary>Non-generic view of an authorization.</summary>
    public interface IAuthorizationInfo
    {
        string? Error { get; }
        Authorization.AccessTokenResponse? AccessTokenResponse { get; }
        DateTime? Received { get; }
    }
}

namespace Tenduke.Client.Authorization
{
    public class AuthorizationCodeGrantArgs
    {
        public string State { get; set; } = Base64Url.Random(16);
        public string? CodeVerifier { get; set; }

        /// <summary>Makes and stores a fresh PKCE code verifier (256 random bits, 43 characters).</summary>
        public AuthorizationCodeGrantArgs WithNewCodeVerifier()
        {
            CodeVerifier = Base64Url.Random(32);
            return this;
        }
    }

    public class AccessTokenResponse
    {
        public string AccessToken { get; set; } = string.Empty;
        public string TokenType { get; set; } = string.Empty;
        public long ExpiresIn { get; set; }
        public string? RefreshToken { get; set; }
        public string? IdToken { get; set; }
        /// <summary>Claims of the verified ID token, or null when there was none.</summary>
        public JObject? IdTokenClaims { get; set; }
    }

    public abstract class Authorization<TConfig, TArgs> : IAuthorizationInfo where TArgs : AuthorizationCodeGrantArgs
    {
        public TConfig OAuthConfig { get; set; } = default!;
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

        /// <summary>Checks state and error of the authorization response; returns the state, or empty on failure. Does not exchange the code.</summary>
        protected virtual string ReadAuthorizationResponse(TArgs args, NameValueCollection responseParameters)
        {
            string? state = responseParameters["state"];
            if (state != args.State)
            {
                Error = "invalid_state";
                return string.Empty;
            }
            string? error = responseParameters["error"];
            if (!string.IsNullOrEmpty(error))
            {
                Error = error;
                return string.Empty;
            }
            return state ?? string.Empty;
        }

        /// <summary>Reads a token endpoint response; an ID token must be RS256-signed by signerKey and unexpired. Failures set Error.</summary>
        protected void ReadAccessTokenResponse(string response, RSA? signerKey)
        {
            JObject json;
            try
            {
                json = JsonConvert.DeserializeObject<JObject>(response, JsonSettings) ?? throw new JsonException();
            }
            catch (JsonException)
            {
                Error = "invalid_response";
                return;
            }
            if (json["error"] != null)
            {
                Error = (string?)json["error"];
                return;
            }
            string? accessToken = (string?)json["access_token"];
            if (string.IsNullOrEmpty(accessToken))
            {
                Error = "invalid_response";
                return;
            }
            string? idToken = (string?)json["id_token"];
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
                TokenType = (string?)json["token_type"] ?? string.Empty,
                ExpiresIn = (long?)json["expires_in"] ?? 0,
                RefreshToken = (string?)json["refresh_token"],
                IdToken = idToken,
                IdTokenClaims = claims
            };
            Received = DateTime.UtcNow;
        }

        private static readonly JsonSerializerSettings JsonSettings = new() { DateParseHandling = DateParseHandling.None };

        private static JObject? VerifyIdToken(string jwt, RSA? key)
        {
            string[] parts = jwt.Split('.');
            if (key == null || parts.Length != 3) return null;
            try
            {
                JObject header = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(Base64Url.Decode(parts[0])), JsonSettings)!;
                if ((string?)header["alg"] != "RS256") return null;
                byte[] signed = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
                if (!key.VerifyData(signed, Base64Url.Decode(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) return null;
                JObject claims = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(Base64Url.Decode(parts[1])), JsonSettings)!;
                long? exp = (long?)claims["exp"];
                if (exp != null && DateTimeOffset.FromUnixTimeSeconds(exp.Value) <= DateTimeOffset.UtcNow) return null;
                return claims;
            }
            catch (Exception ex) when (ex is FormatException or JsonException or CryptographicException or InvalidCastException or ArgumentException)
            {
                return null;
            }
        }
    }
}
