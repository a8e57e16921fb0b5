using System.Collections.Specialized;
using Avalonia;
using Prism.Regions;

namespace Zaltaria.Prodigi.ProdigiCommon.Prism.Behaviors;

/// <summary>
/// Disposes a view, and its view model, once it leaves its region.
/// </summary>
public sealed class DisposeClosedViewsBehavior : RegionBehavior
{
    protected override void OnAttach()
    {
        Region!.Views.CollectionChanged += (_, e) =>
        {
            if (e.Action != NotifyCollectionChangedAction.Remove)
            {
                return;
            }

            foreach (var view in e.OldItems!)
            {
                ((view as StyledElement)?.DataContext as IDisposable)?.Dispose();
                (view as IDisposable)?.Dispose();
            }
        };
    }
}
