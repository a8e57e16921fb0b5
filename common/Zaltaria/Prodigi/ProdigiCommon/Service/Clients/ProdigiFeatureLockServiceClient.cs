namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

/// <summary>
/// The feature lock service has no call yet; the client only reaches the pipe.
/// </summary>
public sealed class ProdigiFeatureLockServiceClient : IProdigiFeatureLockServiceClient
{
}
