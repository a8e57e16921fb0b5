using Avalonia.Controls;
using Avalonia.Layout;

namespace Zaltaria.Prodigi.Launcher.Views;

/// <summary>
/// The user's page, reached once the licence agreement is accepted.
/// </summary>
public sealed class UserView : UserControl
{
    public UserView()
    {
        Content = new TextBlock { Text = LauncherProductInformations.APPLICATIONNAME, FontSize = 28,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
    }
}
