using Zaltaria.Prodigi.Launcher.Models.LMS.Enum;

namespace Zaltaria.Prodigi.Launcher.Models.LMS;

/// <summary>
/// What the licence server sent to activate a device: the e-mail, the activation code, and whether
/// the account is new.
/// </summary>
public sealed class ActivationInfo
{
    public required string Email { get; init; }

    public required string ActivationCode { get; init; }

    public AccountActivationType AccountActivationType { get; init; }
}
