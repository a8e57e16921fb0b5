/*
 * Whether an activation was for a newly created account or an existing one.
 */
namespace Zaltaria.Prodigi.Launcher.Models.LMS.Enum;

public enum AccountActivationType
{
    NewAccount,
    ExistingAccount
}
