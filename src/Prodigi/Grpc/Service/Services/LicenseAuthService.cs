/*
 * Answers session and licence calls. The session comes from the ID token held by the auth client;
 * its payload is read for the user's id and email. The subscription and the authorized
 * applications come from GET requests to the licence server, sent with the held access token as a
 * bearer header. A refused or failed request gives an empty reply instead of a failed call.
 */
using System.Buffers.Text;
using System.Net.Http.Headers;
using System.Text;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using LicenseAuthServiceProto;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Prodigi.Grpc.Service.Services;

/// <summary>
/// The signed-in user and their licences: the user comes from the last sign-in's ID token, the
/// licences from the licence server at "LicenceServer:BaseUrl".
/// </summary>
public sealed class LicenseAuthService(ITendukeAuthClient tendukeAuthClient, IConfiguration configuration)
    : GrpcLicenseAuthService.GrpcLicenseAuthServiceBase
{
    /// <summary>
    /// Static and shared by all instances, so repeated calls reuse connections instead of opening
    /// new ones.
    /// </summary>
    private static readonly HttpClient HttpClient = new();

    public override Task<HardwareId> GetHardwareId(Empty request, ServerCallContext context) =>
        Task.FromResult(new HardwareId { Value = tendukeAuthClient.GetSessionToken() });

    public override Task<UserSessionReply> GetLastUserSession(Empty request, ServerCallContext context)
    {
        var reply = new UserSessionReply();
        if (tendukeAuthClient.AuthToken?.IdToken is { } idToken)
        {
            // The token's signature was checked at sign-in; its payload is the middle part.
            var claims = JObject.Parse(Encoding.UTF8.GetString(Base64Url.DecodeFromChars(idToken.Split('.')[1])));
            // Missing claims become empty strings, since protobuf string fields do not accept
            // null.
            reply.Session = new UserSession
            {
                UserInformation = new UserInformation { Id = (string?)claims["sub"] ?? string.Empty, Email = (string?)claims["email"] ?? string.Empty }
            };
        }

        return Task.FromResult(reply);
    }

    /// <summary>
    /// No answer, or an answer that is not a JSON object, gives a reply without a subscription.
    /// </summary>
    public override async Task<SubscriptionReply> GetCurrentSubscription(Empty request, ServerCallContext context) =>
        await GetFromLicenceServerAsync("subscription") is JObject subscription
            ? new SubscriptionReply { Subscription = new Subscription { EntitlementId = (string?)subscription["entitlementId"] ?? string.Empty } }
            : new SubscriptionReply();

    public override async Task<AuthorizedApplications> GetAuthorizedApplications(Empty request, ServerCallContext context)
    {
        var reply = new AuthorizedApplications();
        if (await GetFromLicenceServerAsync("applications") is JArray applications)
        {
            // Each array element becomes one application; a missing packageName becomes an empty
            // string.
            reply.Applications.AddRange(applications.Select(a => new AuthorizedApplication { PackageName = (string?)a["packageName"] ?? string.Empty }));
        }

        return reply;
    }

    /// <summary>
    /// The licence server's answer, or null when it refuses or cannot be reached.
    /// </summary>
    private async Task<JToken?> GetFromLicenceServerAsync(string resource)
    {
        try
        {
            // For resource "applications" the URL is the configured base URL followed by
            // /licence/applications.
            using var message = new HttpRequestMessage(HttpMethod.Get, $"{configuration["LicenceServer:BaseUrl"]}/licence/{resource}");
            if (tendukeAuthClient.AuthToken?.AccessToken is { } accessToken)
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }

            using var response = await HttpClient.SendAsync(message);
            // A non-success status is logged with its numeric code and gives null, the same as an
            // unreachable server.
            if (!response.IsSuccessStatusCode)
            {
                NLogger.Info($"Licence server refused {resource}: {(int)response.StatusCode}", nameof(LicenseAuthService));
                return null;
            }

            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            // JSON parse errors are caught here too, so a malformed body also gives null.
            NLogger.Warn($"Licence server not reached for {resource}", ex, source: nameof(LicenseAuthService));
            return null;
        }
    }
}
