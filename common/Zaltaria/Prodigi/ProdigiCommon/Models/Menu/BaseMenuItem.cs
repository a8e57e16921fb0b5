/*
 * Base for menu items: a lookup key plus a display name that also has a spoken form.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Models.Menu;

public abstract class BaseMenuItem
{
    public required string Key { get; init; }

    public required ReadableString DisplayName { get; init; }

    public ReadableString GetDisplayName() => DisplayName;
}
