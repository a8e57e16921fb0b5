using System.ComponentModel;

namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Authorization;

public enum AuthorizationError
{
    [Description("activation_restricted")]
    ActivationRestricted,

    [Description("activation_not_found")]
    ActivationNotFound
}
