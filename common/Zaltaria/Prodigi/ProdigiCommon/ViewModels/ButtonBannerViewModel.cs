using System.Collections.ObjectModel;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels;

/// <summary>
/// The buttons of the banner under the page.
/// </summary>
public sealed class ButtonBannerViewModel
{
    public ObservableCollection<ProdigiButtonViewModel> Buttons { get; } = [];
}
