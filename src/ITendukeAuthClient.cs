/*
 * Declares an authentication client that takes a configuration and connects or activates using an
 * RSA key and a network quality. It also exposes the session token, the auth token and the
 * authorization state.
 */
using System.Security.Cryptography;
using Zaltaria.Prodigi.Launcher.Models.LMS;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;

public interface ITendukeAuthClient
{
    string GetSessionToken();

    AuthTokenDto AuthToken { get; }

    void Connect(RSA rsa, NetworkQuality networkQuality);

    void Activate(RSA rsa, ActivationInfo activationInfo, NetworkQuality networkQuality);

    void Configure(TendukeConfiguration configuration);

    AuthorizationState GetAuthorizationState();
}
