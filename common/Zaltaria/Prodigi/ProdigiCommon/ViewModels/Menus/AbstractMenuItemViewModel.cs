/*
 * Base menu item view model, with a settable key and a title that is empty unless overridden.
 */
using ReactiveUI;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;

public abstract class AbstractMenuItemViewModel : ReactiveObject
{
    public string Key { get; set; } = string.Empty;

    public virtual string Title => string.Empty;
}
