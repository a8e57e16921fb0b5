namespace Zaltaria.Prodigi.ProdigiCommon.ContextMenu.Factories;

public interface IContextMenuItemFactory
{
}
