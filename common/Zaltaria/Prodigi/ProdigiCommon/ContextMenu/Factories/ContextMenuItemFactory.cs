namespace Zaltaria.Prodigi.ProdigiCommon.ContextMenu.Factories;

/// <summary>
/// The launcher's menu items have no context menu.
/// </summary>
public sealed class ContextMenuItemFactory : IContextMenuItemFactory
{
}
