// Stand-in for three outside servers on loopback: the 10Duke sign-in server (OAuth code + PKCE, RS256 ID token),
// the licence server (always refuses) and Microsoft Graph send-mail (stores each message in a folder).
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Servers;

public sealed record StubServerOptions
{
    public string CodeParam { get; init; } = "code";
    public string ClientId { get; init; } = "prodigi-launcher";
    public string UserId { get; init; } = "user-1";
    public string UserEmail { get; init; } = "user@example.test";
}

/// <summary>A running set of stand-in servers; disposing stops them.</summary>
public sealed class StubServerHost(WebApplication app) : IAsyncDisposable
{
    /// <summary>The bound base address, e.g. http://127.0.0.1:5080 (the real port when started on port 0).</summary>
    public string Address { get; } = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

    /// <summary>Completes when the host is stopped (e.g. Ctrl+C).</summary>
    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }
}

public static class StubServers
{
    private sealed record Grant(string ClientId, string RedirectUri, string? Challenge);

    /// <summary>Starts all three servers on a loopback url (port 0 picks a free port).</summary>
    public static StubServerHost Start(string url, RSA key, string mailDir, StubServerOptions? options = null)
    {
        options ??= new StubServerOptions();
        var uri = new Uri(url);
        if (!uri.IsLoopback) throw new ArgumentException("The stand-in servers listen on loopback only: " + url);

        WebApplicationBuilder builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.WebHost.UseKestrelCore().UseUrls(url);
        builder.Services.AddRoutingCore();
        WebApplication app = builder.Build();
        var grants = new ConcurrentDictionary<string, Grant>();

        app.MapGet("/oauth2/authz", context => Authorize(context, options, grants));
        app.MapPost("/oauth2/token", context => Token(context, options, grants, key));
        app.MapGet("/activate", context => Page(context, "Activate account"));
        app.MapGet("/signup", context => Page(context, "Sign up"));
        app.Map("/licence/{**rest}", context => Json(context, 403, new JsonObject { ["error"] = "licence_refused" }));
        app.MapPost("/v1.0/me/sendMail", context => SendMail(context, mailDir));
        app.MapPost("/v1.0/users/{id}/sendMail", context => SendMail(context, mailDir));

        app.StartAsync().GetAwaiter().GetResult();
        return new StubServerHost(app);
    }

    private static Task Authorize(HttpContext context, StubServerOptions options, ConcurrentDictionary<string, Grant> grants)
    {
        IQueryCollection q = context.Request.Query;
        string? redirectUri = q["redirect_uri"];
        string? state = q["state"];
        if (string.IsNullOrEmpty(redirectUri) || !Uri.IsWellFormedUriString(redirectUri, UriKind.Absolute))
            return Text(context, 400, "invalid_request: redirect_uri is required");

        string? error = null;
        string? challenge = q["code_challenge"];
        if (q["client_id"] != options.ClientId) error = "access_denied";
        else if (q["response_type"] != "code") error = "unsupported_response_type";
        else if (challenge != null && q["code_challenge_method"] != "S256") error = "invalid_request";

        var parameters = new List<string>();
        if (error == null)
        {
            string code = RandomToken();
            grants[code] = new Grant(options.ClientId, redirectUri, challenge);
            parameters.Add(Uri.EscapeDataString(options.CodeParam) + "=" + code);
        }
        else parameters.Add("error=" + error);
        if (state != null) parameters.Add("state=" + Uri.EscapeDataString(state));
        context.Response.Redirect(redirectUri + (redirectUri.Contains('?') ? "&" : "?") + string.Join("&", parameters));
        return Task.CompletedTask;
    }

    private static async Task Token(HttpContext context, StubServerOptions options, ConcurrentDictionary<string, Grant> grants, RSA key)
    {
        if (!context.Request.HasFormContentType)
        {
            await Json(context, 400, new JsonObject { ["error"] = "invalid_request" });
            return;
        }
        IFormCollection form = await context.Request.ReadFormAsync();
        if (form["grant_type"] != "authorization_code")
        {
            await Json(context, 400, new JsonObject { ["error"] = "unsupported_grant_type" });
            return;
        }
        if (form["client_id"] != options.ClientId)
        {
            await Json(context, 401, new JsonObject { ["error"] = "invalid_client" });
            return;
        }
        string? verifier = form["code_verifier"];
        if (!grants.TryRemove(form["code"].ToString(), out Grant? grant)
            || grant.ClientId != form["client_id"]
            || grant.RedirectUri != form["redirect_uri"]
            || (grant.Challenge != null && (verifier == null || Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) != grant.Challenge)))
        {
            await Json(context, 400, new JsonObject { ["error"] = "invalid_grant" });
            return;
        }

        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var claims = new JsonObject
        {
            ["iss"] = $"{context.Request.Scheme}://{context.Request.Host}",
            ["sub"] = options.UserId,
            ["email"] = options.UserEmail,
            ["aud"] = options.ClientId,
            ["iat"] = now,
            ["exp"] = now + 3600
        };
        await Json(context, 200, new JsonObject
        {
            ["access_token"] = RandomToken(),
            ["token_type"] = "Bearer",
            ["expires_in"] = 3600,
            ["refresh_token"] = RandomToken(),
            ["id_token"] = SignJwt(claims, key)
        });
    }

    private static async Task SendMail(HttpContext context, string mailDir)
    {
        string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
        JsonNode? message;
        try
        {
            message = JsonNode.Parse(body, new JsonNodeOptions { PropertyNameCaseInsensitive = true })?["message"];
        }
        catch (JsonException)
        {
            message = null;
        }
        if (message is not JsonObject)
        {
            await Json(context, 400, new JsonObject { ["error"] = new JsonObject { ["code"] = "ErrorInvalidRequest", ["message"] = "A message is required." } });
            return;
        }

        string folder = Path.Combine(mailDir, $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}"[..28]);
        Directory.CreateDirectory(folder);
        await File.WriteAllTextAsync(Path.Combine(folder, "message.json"), body);
        int index = 0;
        foreach (JsonNode? attachment in message["attachments"] as JsonArray ?? [])
        {
            index++;
            string? bytes = (string?)attachment?["contentBytes"];
            if (bytes == null) continue;
            string name = Path.GetFileName((string?)attachment!["name"] ?? string.Empty);
            if (name.Length == 0 || name == "message.json") name = $"attachment-{index}";
            await File.WriteAllBytesAsync(Path.Combine(folder, name), Convert.FromBase64String(bytes));
        }
        context.Response.StatusCode = (int)HttpStatusCode.Accepted;
    }

    private static Task Page(HttpContext context, string title)
    {
        string query = WebUtility.HtmlEncode(context.Request.QueryString.Value ?? string.Empty);
        context.Response.ContentType = "text/html; charset=utf-8";
        return context.Response.WriteAsync($"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1><p>Query: <code>{query}</code></p></body></html>");
    }

    private static Task Json(HttpContext context, int status, JsonObject json)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        return context.Response.WriteAsync(json.ToJsonString());
    }

    private static Task Text(HttpContext context, int status, string text)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = "text/plain";
        return context.Response.WriteAsync(text);
    }

    private static string SignJwt(JsonObject claims, RSA key)
    {
        string header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\"}"));
        string payload = Base64Url(Encoding.UTF8.GetBytes(claims.ToJsonString()));
        byte[] signature = key.SignData(Encoding.ASCII.GetBytes(header + "." + payload), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return header + "." + payload + "." + Base64Url(signature);
    }

    private static string RandomToken() => Base64Url(RandomNumberGenerator.GetBytes(24));

    private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
