namespace Zaltaria.Prodigi.ProdigiCommon.Models.Auth;

/// <summary>
/// The sign-in server's addresses, given to ITendukeAuthClient.Configure.
/// InvitationUri and ActivationUri are templates taking the activation code as {0} and the escaped
/// e-mail as {1}.
/// </summary>
public sealed class TendukeConfiguration
{
    public static string Scope => "openid profile email";

    public required string LocalisedAuthzUri { get; set; }

    public required string TokenUri { get; set; }

    public string UserInfoUri { get; set; } = string.Empty;

    public required string ClientId { get; set; }

    public required string RedirectUri { get; set; }

    public string InvitationUri { get; set; } = string.Empty;

    public string ActivationUri { get; set; } = string.Empty;
}
