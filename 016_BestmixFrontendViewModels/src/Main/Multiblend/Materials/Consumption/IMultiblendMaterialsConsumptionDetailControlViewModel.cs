/*
 * Defines the consumption detail pane's contract. SelectedMaterialChanged receives a whole
 * RecipeMultiblendMaterialConsumptionOverviewRow, and the remaining members relay filter,
 * constraint-type, global-constraint and swing-setting notifications and clearing requests. Here
 * SolutionAvailabilityChanged returns void, not Task.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption
{
    using Bestmix.Domain.Dtos.Multiblend.Rows;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
    using System.Threading.Tasks;

    public interface IMultiblendMaterialsConsumptionDetailControlViewModel
    {
        Task SelectedMaterialChanged(RecipeMultiblendMaterialConsumptionOverviewRow row);

        void SolutionAvailabilityChanged(bool available);

        Task OnAfterSiteFilterSelected(int siteId);

        Task OnAfterDimensionFilterSelected(int dimensionId);

        void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs);

        void OnGlobalMaterialConsumptionConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

        void Clear();

        void ClearAllSensitivity();

        void ClearPreviousSolution();

        void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName);
    }
}
