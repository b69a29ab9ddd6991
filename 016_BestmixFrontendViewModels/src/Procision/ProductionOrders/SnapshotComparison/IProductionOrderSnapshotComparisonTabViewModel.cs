/*
 * Contract for snapshot comparison tabs to react, asynchronously, to a changed value option, the
 * highlight checkbox, and clearing the snapshots.
 */
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SnapshotComparison
{
    public interface IProductionOrderSnapshotComparisonTabViewModel
    {
        Task OnValueOptionChanged(string valueOptionName);
        Task OnHighlightCheckboxChanged(bool highlight);
        Task OnClearSnapshots();
    }
}
