/*
 * Contract for the feature lock service client; it declares no members.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

public interface IProdigiFeatureLockServiceClient
{
}
