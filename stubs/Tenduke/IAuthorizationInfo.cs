// Stand-in for the 10Duke .NET client: the non-generic view of an authorization.
namespace Tenduke.Client;

public interface IAuthorizationInfo
{
    string? Error { get; }
    Authorization.AccessTokenResponse? AccessTokenResponse { get; }
    DateTime? Received { get; }
}
