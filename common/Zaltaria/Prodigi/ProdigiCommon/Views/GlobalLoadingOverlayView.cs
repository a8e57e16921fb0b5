using Avalonia.Controls;
using Avalonia.Data;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;

namespace Zaltaria.Prodigi.ProdigiCommon.Views;

/// <summary>
/// Layer shown above the pages while the application is busy.
/// </summary>
public sealed class GlobalLoadingOverlayView : UserControl
{
    public GlobalLoadingOverlayView()
    {
        DataContext = new GlobalLoadingOverlayViewModel();
        Content = new ProgressBar { IsIndeterminate = true };
        Bind(IsVisibleProperty, new Binding(nameof(GlobalLoadingOverlayViewModel.IsLoading)));
    }
}
