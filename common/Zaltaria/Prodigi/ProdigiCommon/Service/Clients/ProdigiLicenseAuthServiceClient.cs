/*
 * Implements the license queries as gRPC calls over the shared pipe channel. Each call sends an
 * empty request and returns one field of the reply.
 */
using Google.Protobuf.WellKnownTypes;
using LicenseAuthServiceProto;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

public sealed class ProdigiLicenseAuthServiceClient : IProdigiLicenseAuthServiceClient
{
    private readonly GrpcLicenseAuthService.GrpcLicenseAuthServiceClient _client = new(PipeClient.Channel);

    /// <summary>
    /// Subscription and Session are message fields, which protobuf leaves null when the reply does
    /// not set them; hence the nullable results.
    /// </summary>
    public async Task<Subscription?> GetCurrentSubscriptionAsync() => (await _client.GetCurrentSubscriptionAsync(new Empty())).Subscription;

    public async Task<UserSession?> GetLastUserSessionAsync() => (await _client.GetLastUserSessionAsync(new Empty())).Session;

    public async Task<string> GetHardwareIdAsync() => (await _client.GetHardwareIdAsync(new Empty())).Value;

    public async Task<IEnumerable<AuthorizedApplication>> GetAuthorizedApplicationsAsync() =>
        (await _client.GetAuthorizedApplicationsAsync(new Empty())).Applications;
}
