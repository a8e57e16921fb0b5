namespace Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth;

public sealed class AuthTokenDto
{
    public long ExpiresIn { get; set; }

    public string? AccessToken { get; set; }

    public string? RefreshToken { get; set; }

    public string? IdToken { get; set; }

    public string? TokenType { get; set; }

    /// <summary>
    /// Seconds since the Unix epoch at which the tokens were received.
    /// </summary>
    public long IssuedAt { get; set; }
}
