using Zaltaria.GeneratedMenu;
using Zaltaria.Prodigi.Launcher.Mappers;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;

namespace Zaltaria.Prodigi.Launcher.ViewModels;

/// <summary>
/// The settings menu: the view models of the items this platform supports.
/// </summary>
public sealed class MenuSettingsViewModel(MenuMapperLauncher menuMapper)
{
    public IReadOnlyList<AbstractMenuItemViewModel> Items { get; } =
        LauncherSettingsMenu.CreateItems().Select(item => menuMapper.ToViewModel(item)).OfType<AbstractMenuItemViewModel>().ToList();
}
