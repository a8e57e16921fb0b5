// Stand-in for the 10Duke .NET client: authorization URI (PKCE S256) and the token request.
using System.Security.Cryptography;
using System.Text;
using Tenduke.Client.Authorization;
using Tenduke.Client.Config;

namespace Tenduke.Client.Util;

public static class OAuthUtil
{
    public const string RESPONSE_TYPE_CODE = "code";

    private static readonly HttpClient Http = new();

    /// <summary>POSTs the authorization code grant to config.TokenUri; returns the response body, also on an error status.</summary>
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
        using var reader = new StreamReader(response.Content.ReadAsStream());
        return reader.ReadToEnd();
    }
}

public static class AuthorizationUri
{
    /// <summary>config.AuthzUri plus the authorization request query (keeps its own query); with PKCE adds an S256 code challenge.</summary>
    public static Uri BuildAuthorizationUri(IAuthorizationCodeGrantConfig config, string responseType, AuthorizationCodeGrantArgs args)
    {
        var query = new List<(string, string)>
        {
            ("response_type", responseType),
            ("client_id", config.ClientID),
            ("redirect_uri", config.RedirectUri),
            ("scope", config.Scope),
            ("state", args.State)
        };
        if (config.UsePkce)
        {
            if (args.CodeVerifier == null) args.WithNewCodeVerifier();
            query.Add(("code_challenge", Base64Url.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(args.CodeVerifier!)))));
            query.Add(("code_challenge_method", "S256"));
        }
        var builder = new UriBuilder(config.AuthzUri);
        string existing = builder.Query.TrimStart('?');
        string added = string.Join("&", query.Select(p => Uri.EscapeDataString(p.Item1) + "=" + Uri.EscapeDataString(p.Item2 ?? string.Empty)));
        builder.Query = existing.Length == 0 ? added : existing + "&" + added;
        return builder.Uri;
    }
}

internal static class Base64Url
{
    public static string Encode(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public static byte[] Decode(string text)
    {
        string s = text.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
    }

    public static string Random(int bytes) => Encode(RandomNumberGenerator.GetBytes(bytes));
}
