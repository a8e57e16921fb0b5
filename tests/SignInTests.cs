using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Web;
using Avalonia.Headless.XUnit;
using Prism.Ioc;
using Servers;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;

namespace Prodigi.Tests;

/// <summary>
/// 10Duke sign-in through the launcher's client against the sign-in server stand-in, whose code
/// parameter is the hidden key the flow reads.
/// </summary>
public class SignInTests
{
    private static readonly RSA Key = RSA.Create(2048);

    private static readonly StubServerHost Server = StubServers.Start("http://127.0.0.1:0", Key,
        Path.Combine(TestApp.DataHome, "mail"), new StubServerOptions { CodeParam = "-955577026" });

    private static ITendukeAuthClient Client(string authzUri, string clientId = "prodigi-launcher")
    {
        var client = ContainerLocator.Current.Resolve<ITendukeAuthClient>();
        client.Configure(new TendukeConfiguration
        {
            LocalisedAuthzUri = authzUri,
            TokenUri = Server.Address + "/oauth2/token",
            ClientId = clientId,
            RedirectUri = Server.Address + "/signed-in"
        });
        return client;
    }

    [AvaloniaFact]
    public void SignsInWithPkceThenFailsWhenRefusedOrSignedWithAnotherKey()
    {
        // The authorization address goes through a listener of the test that notes it and sends the
        // window on to the server.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var proxy = new HttpListener { Prefixes = { $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/" } };
        port.Stop();
        proxy.Start();
        Uri? asked = null;
        _ = proxy.GetContextAsync().ContinueWith(t =>
        {
            asked = t.Result.Request.Url;
            t.Result.Response.Redirect(Server.Address + "/oauth2/authz" + asked!.Query);
            t.Result.Response.Close();
        });
        var client = Client(proxy.Prefixes.First() + "authz");

        client.Connect(Key, NetworkQuality.Good);
        proxy.Close();

        Assert.Equal(AuthorizationState.Authenticated, client.GetAuthorizationState());
        var token = client.AuthToken!;
        Assert.Equal(("Bearer", 3600L, 3), (token.TokenType, token.ExpiresIn, token.IdToken!.Split('.').Length));
        Assert.NotEmpty(token.AccessToken!);
        Assert.NotEmpty(token.RefreshToken!);
        Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - token.IssuedAt, 0, 30);
        Assert.NotEmpty(client.GetSessionToken());
        var query = HttpUtility.ParseQueryString(asked!.Query);
        Assert.Equal("prodigi-launcher", query["client_id"]);
        Assert.Equal(Server.Address + "/signed-in", query["redirect_uri"]);
        Assert.Equal("code", query["response_type"]);
        Assert.Equal(TendukeConfiguration.Scope, query["scope"]);
        Assert.NotEmpty(query["state"]!);
        // The server let the code go only for the verifier that hashes to this challenge.
        Assert.Equal(43, query["code_challenge"]!.Length);
        Assert.Equal("S256", query["code_challenge_method"]);

        // A refusal drops the session; a token the key did not sign is not taken.
        client = Client(Server.Address + "/oauth2/authz", "another-client");
        client.Connect(Key, NetworkQuality.Good);
        Assert.Equal(AuthorizationState.AuthenticationFailed, client.GetAuthorizationState());
        Assert.Null(client.AuthToken);
        client = Client(Server.Address + "/oauth2/authz");
        client.Connect(RSA.Create(2048), NetworkQuality.Good);
        Assert.Equal(AuthorizationState.AuthenticationFailed, client.GetAuthorizationState());
        Assert.Null(client.AuthToken);
    }
}
