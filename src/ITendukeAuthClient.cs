/// <summary>
/// Contract for the sign-in client; Connect and Activate both need an RSA key and a network
/// quality, and Activate also takes ActivationInfo.
/// </summary>
public interface ITendukeAuthClient
{
    string GetSessionToken();

    Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth.AuthTokenDto AuthToken { get; }

    void Connect(System.Security.Cryptography.RSA rsa, Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums.NetworkQuality networkQuality);

    void Activate(System.Security.Cryptography.RSA rsa, Zaltaria.Prodigi.Launcher.Models.LMS.ActivationInfo activationInfo, Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums.NetworkQuality networkQuality);

    void Configure(Zaltaria.Prodigi.ProdigiCommon.Models.Auth.TendukeConfiguration configuration);

    Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth.AuthorizationState GetAuthorizationState();
}
