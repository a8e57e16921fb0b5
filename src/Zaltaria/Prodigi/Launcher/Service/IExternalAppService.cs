/*
 * Contract for the external apps list: a read-only observable collection the UI can bind to, plus
 * refresh, pin, unpin and swap operations, all asynchronous.
 */
using System.Collections.ObjectModel;
using Zaltaria.Prodigi.Launcher.Models;

namespace Zaltaria.Prodigi.Launcher.Service;

public interface IExternalAppService
{
    ReadOnlyObservableCollection<IExternalApp> ExternalApps { get; }

    Task RefreshAllExternalAppsAsync();

    Task<List<IExternalApp>> GetPinnedExternalAppsAsync();

    Task PinExternalAppAsync(IExternalApp app);

    Task UnpinExternalAppAsync(IExternalApp app);

    Task SwitchAppsAsync(IExternalApp appA, IExternalApp appB);
}
