/*
 * Builds the settings menu in code: an ItemsControl bound to the Items list of the data context,
 * showing each int-picker item as its title above its button banner.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Zaltaria.Prodigi.Launcher.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.Views.ButtonBanner;

namespace Zaltaria.Prodigi.Launcher.Views;

/// <summary>
/// The settings menu: each item's title and its banner of buttons.
/// </summary>
public sealed class MenuSettingsView : UserControl
{
    public MenuSettingsView()
    {
        var items = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<IntPickerMenuItemViewModel>((_, _) =>
            {
                var title = new TextBlock();
                title.Bind(TextBlock.TextProperty, new Binding(nameof(IntPickerMenuItemViewModel.Title)));
                var banner = new ButtonBannerView();
                // The banner's DataContext becomes the item's ButtonBanner, so the banner view's
                // own bindings resolve against that object.
                banner.Bind(DataContextProperty, new Binding(nameof(IntPickerMenuItemViewModel.ButtonBanner)));
                return new StackPanel { Children = { title, banner } };
            })
        };
        items.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(MenuSettingsViewModel.Items)));
        Content = items;
    }
}
