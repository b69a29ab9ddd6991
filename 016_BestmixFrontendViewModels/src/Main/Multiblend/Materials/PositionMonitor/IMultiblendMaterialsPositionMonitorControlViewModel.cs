/*
 * Position-monitor view model contract: IsActive, awaitable refresh, availability, solution,
 * filter and dimension hooks and ApplyMaterialPrices, plus synchronous batch-weight and
 * RefreshOnNextActivate calls. The Materials namespace declares a same-named twin.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.PositionMonitor
{
    using System.Threading.Tasks;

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
