/*
 * Contract for the materials bin allocation view model. It exposes an active flag, awaited
 * notifications for refresh, solution, site, dimension and global constraint changes, and a
 * deferred refresh request.
 */
using System.Threading.Tasks;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
    public interface IMultiblendMaterialsBinAllocationControlViewModel
    {
        bool IsActive { get; }

        Task OnAfterEntityRefresh();
        Task OnAfterSolutionChanged();
        Task OnAfterSiteFilterSelected(int siteId);
        Task OnAfterDimensionFilterSelected(int dimensionId);
        Task OnAfterDimensionChange();
        Task OnGlobalMaterialBinAlloationConstraintChanged();
        void RefreshOnNextActivate();
    }
}
