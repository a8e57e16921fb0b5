/*
 * Maps menu items to view models for the Windows launcher, and intercepts two int-picker settings:
 * screen brightness and cursor size. For these it builds a Windows-specific picker view model,
 * which also receives the OS settings controller, or returns null to hide the item when the
 * controller reports that the change is unsupported. Any other item goes to the base mapper
 * unchanged, including a matching key on an item that is not an IntPickerSettingMenuItem.
 */
using Zaltaria.GeneratedMenu;
using Zaltaria.Prodigi.Launcher.Windows.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.ContextMenu.Factories;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Menu;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons.Factory;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Zaltaria.Prodigi.Launcher.Mappers;
using Prism.Events;
using Prism.Regions;

public sealed class MenuMapperLauncherWindows : MenuMapperLauncher
{
    /// <summary>
    /// Queried on each mapping call for OS support, and also handed to every Windows picker view
    /// model it creates.
    /// </summary>
    private readonly IOperatingSystemSettingsController _operatingSettingController;

    public MenuMapperLauncherWindows(IOperatingSystemSettingsController operatingSettingController, IProdigiTtsServiceClient ttsServiceClient, IContextMenuItemFactory contextMenuItemFactory, IProdigiSettingServiceClient settingServiceClient, IEventAggregator eventAggregator, IRegionManager regionManager, ISoundPlayer soundPlayer, IProdigiFeatureLockServiceClient featureLockServiceClient, IProdigiButtonFactory buttonFactory) : base(ttsServiceClient, contextMenuItemFactory, settingServiceClient, eventAggregator, regionManager, soundPlayer, featureLockServiceClient, buttonFactory)
    {
        _operatingSettingController = operatingSettingController;
    }

    /// <summary>
    /// A null result means the item is left out of the menu, so callers must skip nulls.
    /// </summary>
    public override AbstractMenuItemViewModel? ToViewModel(BaseMenuItem menuItem, ActionDictionary? actionDictionary = null, TypedActionDictionary<string>? contextMenuActionDictionary = null, bool isForContextMenu = false)
    {
        var key = menuItem.Key;
        
        // Both key and type must match; if the key matches on another item type, the item falls
        // through to the base mapping below.
        if (menuItem.Key == MenuItemKeys.SETTING_screen_brightness
            && menuItem is IntPickerSettingMenuItem brightnessMenuItem)
        {
            // Support is checked on every call rather than cached, so the result follows the
            // controller's current answer.
            if (!_operatingSettingController.ChangingBrightnessSupported())
                return null;

            return new IntPickerMenuItemWindowsViewModel(menuItem.GetDisplayName, this._settingServiceClient, _operatingSettingController, this._contextMenuItemFactory, this._eventAggregator, this._ttsServiceClient, this._soundPlayer, this._buttonFactory)
            {
                Key = key,
                IntPickerSettingMenuItem = brightnessMenuItem
            };
        }
        
        if (menuItem.Key == MenuItemKeys.SETTING_cursor_size
            && menuItem is IntPickerSettingMenuItem cursorSizeMenuItem)
        {
            if(!_operatingSettingController.IsChangingCursorSizeSupported())
                return null;
            
            return new IntPickerMenuItemWindowsViewModel(menuItem.GetDisplayName, this._settingServiceClient, _operatingSettingController, this._contextMenuItemFactory, this._eventAggregator, this._ttsServiceClient, this._soundPlayer, this._buttonFactory)
            {
                Key = key,
                IntPickerSettingMenuItem = cursorSizeMenuItem
            };
        }
        
        // All items not handled above, including the extra dictionaries and the context-menu flag,
        // go to the shared launcher mapping.
        return base.ToViewModel(menuItem, actionDictionary, contextMenuActionDictionary, isForContextMenu);
    }
}
