/*
 * Declares the detail view for one selected consolidated material row. It reacts to selection,
 * solution availability, site and dimension filters and constraint type changes, and offers
 * separate clearing of content, sensitivity and the previous solution.
 */
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials
{
    public interface IMultiblendConsolidatedMaterialsDetailControlViewModel
    {
        Task SelectedMaterialChanged(RecipeMultiblendConsolidatedMaterialOverviewRow row);
        Task SolutionAvailabilityChanged(bool available);
        Task OnAfterSiteFilterSelected(int siteId);
        Task OnAfterDimensionFilterSelected(int dimensionId);
        void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs);
        void Clear();
        void ClearAllSensitivity();
        void ClearPreviousSolution();
        bool IsActive { get; }
    }
}
