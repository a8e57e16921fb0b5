using System.ComponentModel;

namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Authorization;

// The descriptions are the hidden string table's keys, as its stand-in gives them: the errors
// AuthorizationFlow sets in its response check and its list check, in that order.
public enum AuthorizationError
{
    [Description("-955575449")]
    ActivationRestricted,

    [Description("-955575432")]
    ActivationNotFound
}
