// Stand-in for the 10Duke .NET client: authorization URI (PKCE S256) and the token request.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using Tenduke.Client.Authorization;
using Tenduke.Client.Config;

namespace Tenduke.Client.Util;

public static class OAuthUtil
{
    public const string RESPONSE_TYPE_CODE = "code";

    private static readonly HttpClient Http = new();

    // Returns the response body, also on an error status.
    public static string RequestAccessToken(string code, IAuthorizationCodeGrantConfig config, string? codeVerifier)
    {
        var form = new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code",
            ["code"] = code,
            ["redirect_uri"] = config.RedirectUri,
            ["client_id"] = config.ClientID
        };
        if (!string.IsNullOrEmpty(config.ClientSecret)) form["client_secret"] = config.ClientSecret;
        if (!string.IsNullOrEmpty(codeVerifier)) form["code_verifier"] = codeVerifier;
        using var request = new HttpRequestMessage(HttpMethod.Post, config.TokenUri) { Content = new FormUrlEncodedContent(form) };
        request.Headers.Accept.ParseAdd("application/json");
        using HttpResponseMessage response = Http.Send(request);
        return new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
    }
}

public static class AuthorizationUri
{
    public static Uri BuildAuthorizationUri(IAuthorizationCodeGrantConfig config, string responseType, AuthorizationCodeGrantArgs args)
    {
        string Pair(string name, string? value) => name + "=" + Uri.EscapeDataString(value ?? "");
        string added = string.Join("&", Pair("response_type", responseType), Pair("client_id", config.ClientID),
            Pair("redirect_uri", config.RedirectUri), Pair("scope", config.Scope), Pair("state", args.State));
        if (config.UsePkce)
        {
            if (args.CodeVerifier == null) args.WithNewCodeVerifier();
            string challenge = Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(args.CodeVerifier!)));
            added += "&" + Pair("code_challenge", challenge) + "&code_challenge_method=S256";
        }
        var builder = new UriBuilder(config.AuthzUri);
        string existing = builder.Query.TrimStart('?');
        builder.Query = existing.Length == 0 ? added : existing + "&" + added;
        return builder.Uri;
    }
}
