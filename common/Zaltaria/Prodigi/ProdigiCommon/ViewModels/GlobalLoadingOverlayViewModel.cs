/*
 * Bindable loading flag for the global overlay. Cleanup resets it to false, which notifies
 * bindings if it was set.
 */
using ReactiveUI;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels;

public sealed class GlobalLoadingOverlayViewModel : ReactiveObject, ICleanup
{
    private bool _isLoading;

    public bool IsLoading
    {
        get => _isLoading;
        set => this.RaiseAndSetIfChanged(ref _isLoading, value);
    }

    public void Cleanup() => IsLoading = false;
}
