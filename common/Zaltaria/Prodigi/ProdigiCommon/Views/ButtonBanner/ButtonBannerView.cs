/*
 * Shows a horizontal row of buttons, one for each item in the data context's Buttons collection,
 * each drawn by a ProdigiButtonView.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons;
using Zaltaria.Prodigi.ProdigiCommon.Views.Buttons;

namespace Zaltaria.Prodigi.ProdigiCommon.Views.ButtonBanner;

public sealed class ButtonBannerView : UserControl
{
    public ButtonBannerView()
    {
        var buttons = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal }),
            ItemTemplate = new FuncDataTemplate<ProdigiButtonViewModel>((_, _) => new ProdigiButtonView())
        };
        // The path resolves against the inherited DataContext, so the row stays empty until a
        // context with Buttons is set.
        buttons.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(ButtonBannerViewModel.Buttons)));
        Content = buttons;
    }
}
