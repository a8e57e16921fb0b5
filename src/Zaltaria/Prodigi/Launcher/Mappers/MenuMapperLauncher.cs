/*
 * Base mapper from menu item models to menu view models. The constructor stores the TTS, setting
 * and feature-lock service clients, the context-menu item and button factories, the event
 * aggregator, the region manager and the sound player as protected fields. Subclasses use these
 * fields when they override ToViewModel; the base method maps nothing.
 */
using Prism.Events;
using Prism.Regions;
using Zaltaria.Prodigi.ProdigiCommon.ContextMenu.Factories;
using Zaltaria.Prodigi.ProdigiCommon.Models.Menu;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons.Factory;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.Launcher.Mappers;

/// <summary>
/// Makes the view models of the launcher's menu items; each platform maps the items it supports.
/// </summary>
public class MenuMapperLauncher
{
    /// <summary>
    /// Protected and readonly, so subclasses can use the services but cannot replace them after
    /// construction.
    /// </summary>
    protected readonly IProdigiTtsServiceClient _ttsServiceClient;
    protected readonly IContextMenuItemFactory _contextMenuItemFactory;
    protected readonly IProdigiSettingServiceClient _settingServiceClient;
    protected readonly IEventAggregator _eventAggregator;
    protected readonly IRegionManager _regionManager;
    protected readonly ISoundPlayer _soundPlayer;
    protected readonly IProdigiFeatureLockServiceClient _featureLockServiceClient;
    protected readonly IProdigiButtonFactory _buttonFactory;

    /// <summary>
    /// Each of the eight dependencies is stored unchanged, with no null check, and nothing is
    /// called during construction.
    /// </summary>
    public MenuMapperLauncher(IProdigiTtsServiceClient ttsServiceClient, IContextMenuItemFactory contextMenuItemFactory,
        IProdigiSettingServiceClient settingServiceClient, IEventAggregator eventAggregator, IRegionManager regionManager,
        ISoundPlayer soundPlayer, IProdigiFeatureLockServiceClient featureLockServiceClient, IProdigiButtonFactory buttonFactory)
    {
        _ttsServiceClient = ttsServiceClient;
        _contextMenuItemFactory = contextMenuItemFactory;
        _settingServiceClient = settingServiceClient;
        _eventAggregator = eventAggregator;
        _regionManager = regionManager;
        _soundPlayer = soundPlayer;
        _featureLockServiceClient = featureLockServiceClient;
        _buttonFactory = buttonFactory;
    }

    /// <summary>
    /// Gives null for an item that no platform maps, which leaves it out of the menu.
    /// </summary>
    public virtual AbstractMenuItemViewModel? ToViewModel(BaseMenuItem menuItem, ActionDictionary? actionDictionary = null,
        TypedActionDictionary<string>? contextMenuActionDictionary = null, bool isForContextMenu = false) => null;
}
