/*
 * Declares the notifications the external ratio view reacts to: refresh, solution, batch weight,
 * filter and dimension changes, and a refresh deferred to the next activation.
 */
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints
{
    public interface IMultiblendExternalRatioControlViewModel
    {
        Task OnAfterEntityRefresh();
        Task SolutionAvailabilityChanged(bool available);
        void OnAfterBatchWeightChanged();
        Task OnAfterSolutionChanged();
        Task OnAfterSiteFilterSelected(int siteId);
        Task OnAfterDimensionFilterSelected(int dimensionId);
        Task OnAfterDimensionChange();
        void RefreshOnNextActivate();
    }
}
