/*
 * Lays out an agreement page in code, bound to a BaseUserAgreementViewModel: the title at the top,
 * Decline and Accept along the bottom, and the web view filling the rest. Whenever the DataContext
 * becomes such a view model, the view hands it closures over these controls. Through them the view
 * model can enable Accept, move focus, show the web view, anchor an overlay and raise key events
 * on the view.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Zaltaria.Prodigi.Launcher.ViewModels.UserAgreement;

namespace Zaltaria.Prodigi.Launcher.Views.UserAgreement;

/// <summary>
/// An agreement page: its title, the document's web view, and Accept and Decline.
/// </summary>
public class UserAgreementView : UserControl
{
    public UserAgreementView()
    {
        var title = new TextBlock { FontSize = 28, Margin = new(0, 80, 0, 16) };
        title.Bind(TextBlock.TextProperty, new Binding(nameof(BaseUserAgreementViewModel.Title)));
        var webView = new ContentControl();
        webView.Bind(ContentProperty, new Binding(nameof(BaseUserAgreementViewModel.EmbeddedWebView)));
        var accept = new Button { Content = "Accept", Name = "AcceptButton" };
        accept.Bind(Button.CommandProperty, new Binding(nameof(BaseUserAgreementViewModel.AcceptCommand)));
        var decline = new Button { Content = "Decline", Name = "DeclineButton" };
        decline.Bind(Button.CommandProperty, new Binding(nameof(BaseUserAgreementViewModel.DeclineCommand)));
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16, Children = { decline, accept } };
        DockPanel.SetDock(title, Dock.Top);
        DockPanel.SetDock(buttons, Dock.Bottom);
        // The web view is added last, so the DockPanel gives it the space left over by the docked
        // title and buttons.
        Content = new DockPanel { Margin = new(40), Children = { title, buttons, webView } };
        DataContextChanged += (_, _) =>
        {
            // Any other DataContext, including null, is ignored.
            if (DataContext is not BaseUserAgreementViewModel viewModel)
            {
                return;
            }

            viewModel.EnableAcceptButton = () => accept.IsEnabled = true;
            viewModel.FocusNext = () => accept.Focus();
            viewModel.FocusPrevious = () => decline.Focus();
            viewModel.FocusWebView = () => webView.Focus();
            viewModel.DisplayNativeControl = () => webView.IsVisible = true;
            viewModel.OverlayPositionAnchor = () => webView;
            viewModel.OnWebViewKeyDown = e =>
            {
                // The event is retagged as this control's KeyDownEvent before it is raised, so key
                // handlers on the view receive presses made inside the page.
                e.RoutedEvent = KeyDownEvent;
                RaiseEvent(e);
            };
        };
    }
}
