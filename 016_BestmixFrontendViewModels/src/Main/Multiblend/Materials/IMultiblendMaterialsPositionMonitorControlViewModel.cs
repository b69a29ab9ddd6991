/*
 * Declares a position-monitor view model contract in the Materials namespace. An identically named
 * interface with the same members sits in the PositionMonitor namespace; as distinct types,
 * references must pick one by namespace.
 */
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
    public interface IMultiblendMaterialsPositionMonitorControlViewModel
    {
        bool IsActive { get; }
        Task OnAfterEntityRefresh();

        Task SolutionAvailabilityChanged(bool available);

        void OnAfterBatchWeightChanged();

        Task OnAfterSolutionChanged();

        Task OnAfterSiteFilterSelected(int siteId);

        Task OnAfterDimensionFilterSelected(int dimensionId);

        Task OnAfterDimensionChange();

        Task ApplyMaterialPrices();

        void RefreshOnNextActivate();

    }
}
