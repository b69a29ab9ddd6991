/*
 * Lists the asynchronous hooks a snapshot-comparison tab offers for site, dimension, value option,
 * reset and highlight changes, plus Caliburn.Micro activation and deactivation events with
 * asynchronous handlers.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison;

public interface IMultiblendSnapshotComparisonTabViewModel
{
    Task OnAfterSiteFilterSelected(int selectedSiteId);
    Task OnAfterDimensionFilterSelected(int selectedDimensionId);
    Task OnValueOptionChanged(string valueOptionName);
    Task OnAfterResetSnapshots();
    Task OnHighlightCheckboxChanged(bool highlight);

    event Caliburn.Micro.AsyncEventHandler<Caliburn.Micro.ActivationEventArgs> Activated;
    event Caliburn.Micro.AsyncEventHandler<Caliburn.Micro.DeactivationEventArgs> Deactivated;
}
