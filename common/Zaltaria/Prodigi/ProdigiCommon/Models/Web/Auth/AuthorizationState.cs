/*
 * Outcomes of an authorization check: failed, authenticated, activation restricted or activation
 * not found.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;

public enum AuthorizationState
{
    AuthenticationFailed,
    Authenticated,
    ActivationRestricted,
    ActivationNotFound
}
