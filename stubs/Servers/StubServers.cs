// Stand-in for three outside servers on loopback: the 10Duke sign-in server (OAuth code + PKCE, RS256 ID token),
// the licence server (always refuses) and Microsoft Graph send-mail (stores each message in a folder).
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers;

public sealed record StubServerOptions(
    string CodeParam = "code", string ClientId = "prodigi-launcher", string UserId = "user-1", string UserEmail = "user@example.test");

public sealed class StubServerHost(WebApplication app) : IAsyncDisposable
{
    // The bound base address: the real port when started on port 0.
    public string Address { get; } = app.Urls.First();

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }
}

public static class StubServers
{
    public static StubServerHost Start(string url, RSA key, string mailDir, StubServerOptions? options = null)
    {
        options ??= new StubServerOptions();
        if (!new Uri(url).IsLoopback) throw new ArgumentException("The stand-in servers listen on loopback only: " + url);
        WebApplicationBuilder builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.WebHost.UseKestrelCore().UseUrls(url);
        builder.Services.AddRoutingCore();
        WebApplication app = builder.Build();
        var grants = new ConcurrentDictionary<string, (string RedirectUri, string? Challenge)>();

        Task Authorize(HttpContext context)
        {
            IQueryCollection q = context.Request.Query;
            string? redirectUri = q["redirect_uri"], state = q["state"], challenge = q["code_challenge"];
            if (!Uri.IsWellFormedUriString(redirectUri, UriKind.Absolute))
            {
                return Write(context, 400, "text/plain", "invalid_request: redirect_uri is required");
            }
            // An unknown client_id is still redirected back with access_denied, while OAuth 2.0
            // forbids redirecting for an invalid client, and redirect_uri is not checked against
            // any registered address.
            string? error = q["client_id"] != options.ClientId ? "access_denied"
                : q["response_type"] != "code" ? "unsupported_response_type"
                : challenge != null && q["code_challenge_method"] != "S256" ? "invalid_request"
                : null;
            string code = RandomToken();
            if (error == null) grants[code] = (redirectUri!, challenge);
            string parameters = error == null ? Uri.EscapeDataString(options.CodeParam) + "=" + code : "error=" + error;
            if (state != null) parameters += "&state=" + Uri.EscapeDataString(state);
            context.Response.Redirect(redirectUri + (redirectUri!.Contains('?') ? "&" : "?") + parameters);
            return Task.CompletedTask;
        }

        async Task Token(HttpContext context)
        {
            IFormCollection? form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
            // Only the authorization_code grant is accepted, so a refresh_token grant is refused
            // as unsupported, unlike an OAuth server that issues refresh tokens.
            string? verifier = form?["code_verifier"];
            (int Status, string Error)? refusal = form == null ? (400, "invalid_request")
                : form["grant_type"] != "authorization_code" ? (400, "unsupported_grant_type")
                : form["client_id"] != options.ClientId ? (401, "invalid_client")
                : !grants.TryRemove(form["code"].ToString(), out var grant) || grant.RedirectUri != form["redirect_uri"]
                    || grant.Challenge != null && (verifier == null || Hash(verifier) != grant.Challenge) ? (400, "invalid_grant")
                : null;
            if (refusal != null)
            {
                await Json(context, refusal.Value.Status, new { error = refusal.Value.Error });
                return;
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // No nonce is included even when the authorization request sent one, while OpenID
            // Connect requires the ID token to echo it.
            var claims = new
            {
                iss = $"{context.Request.Scheme}://{context.Request.Host}",
                sub = options.UserId,
                email = options.UserEmail,
                aud = options.ClientId,
                iat = now,
                exp = now + 3600
            };
            string header = Base64Url.EncodeToString("{\"alg\":\"RS256\",\"typ\":\"JWT\"}"u8);
            string signed = header + "." + Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(claims));
            byte[] signature = key.SignData(Encoding.ASCII.GetBytes(signed), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            await Json(context, 200, new
            {
                access_token = RandomToken(),
                token_type = "Bearer",
                expires_in = 3600,
                refresh_token = RandomToken(),
                id_token = signed + "." + Base64Url.EncodeToString(signature)
            });
        }

        // The Authorization header is ignored and nothing is sent, while Microsoft Graph refuses a
        // request without a valid bearer token and delivers the message.
        async Task SendMail(HttpContext context)
        {
            string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            JsonNode? message = null;
            try
            {
                message = JsonNode.Parse(body, new JsonNodeOptions { PropertyNameCaseInsensitive = true })?["message"];
            }
            catch (JsonException)
            {
            }
            if (message is not JsonObject)
            {
                await Json(context, 400, new { error = new { code = "ErrorInvalidRequest", message = "A message is required." } });
                return;
            }
            string folder = Path.Combine(mailDir, $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}"[..28]);
            Directory.CreateDirectory(folder);
            await File.WriteAllTextAsync(Path.Combine(folder, "message.json"), body);
            int index = 0;
            foreach (JsonNode? attachment in message["attachments"] as JsonArray ?? [])
            {
                index++;
                if ((string?)attachment?["contentBytes"] is not { } bytes) continue;
                // Only a plain file name, and never over message.json.
                string name = Path.GetFileName((string?)attachment!["name"] ?? "");
                if (name is "" or "message.json") name = $"attachment-{index}";
                await File.WriteAllBytesAsync(Path.Combine(folder, name), Convert.FromBase64String(bytes));
            }
            context.Response.StatusCode = (int)HttpStatusCode.Accepted;
        }

        app.MapGet("/oauth2/authz", Authorize);
        app.MapPost("/oauth2/token", Token);
        app.MapGet("/activate", context => Page(context, "Activate account"));
        app.MapGet("/signup", context => Page(context, "Sign up"));
        app.Map("/licence/{**rest}", context => Json(context, 403, new { error = "licence_refused" }));
        app.MapPost("/v1.0/me/sendMail", SendMail);
        app.MapPost("/v1.0/users/{id}/sendMail", SendMail);
        app.StartAsync().GetAwaiter().GetResult();
        return new StubServerHost(app);
    }

    private static Task Page(HttpContext context, string title)
    {
        string query = WebUtility.HtmlEncode(context.Request.QueryString.Value);
        return Write(context, 200, "text/html; charset=utf-8",
            $"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1><p>Query: <code>{query}</code></p></body></html>");
    }

    private static Task Json(HttpContext context, int status, object value) =>
        Write(context, status, "application/json", JsonSerializer.Serialize(value));

    private static Task Write(HttpContext context, int status, string contentType, string text)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        return context.Response.WriteAsync(text);
    }

    private static string Hash(string verifier) => Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));

    private static string RandomToken() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(24));
}
