/*
 * A button whose content and command bind to the Text and Command of its button view model.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons;

namespace Zaltaria.Prodigi.ProdigiCommon.Views.Buttons;

public sealed class ProdigiButtonView : Button
{
    /// <summary>
    /// Reusing Button's style key lets the theme's button style apply to this subclass.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(Button);

    public ProdigiButtonView()
    {
        Bind(ContentProperty, new Binding(nameof(ProdigiButtonViewModel.Text)));
        Bind(CommandProperty, new Binding(nameof(ProdigiButtonViewModel.Command)));
    }
}
