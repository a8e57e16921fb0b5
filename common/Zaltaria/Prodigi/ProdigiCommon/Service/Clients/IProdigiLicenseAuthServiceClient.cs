/*
 * Asynchronous license queries: current subscription and last user session, either possibly null,
 * plus the hardware id and the authorized applications.
 */
using LicenseAuthServiceProto;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

public interface IProdigiLicenseAuthServiceClient
{
    Task<Subscription?> GetCurrentSubscriptionAsync();

    Task<UserSession?> GetLastUserSessionAsync();

    Task<string> GetHardwareIdAsync();

    Task<IEnumerable<AuthorizedApplication>> GetAuthorizedApplicationsAsync();
}
