/*
 * Defines the contract-stock tab's main view model contract: awaitable hooks for entity refresh,
 * solution availability and change, site and dimension filters and dimension changes; synchronous
 * handlers for contract-stock constraint, price and batch-weight edits; and reset calls.
 * LoadConstraints takes FormulaProjectMaterialStockConstraintCollection, the same concrete type as
 * the stock tab's loader, rather than a generic sequence.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock
{
    public interface IMultiblendMaterialsContractStockControlViewModel
    {
        bool IsActive { get; }

        Task OnAfterEntityRefresh();

        Task SolutionAvailabilityChanged(bool available);

        void OnGlobalMaterialContractStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

        void OnMaterialsContractStockPriceValueChanged(GlobalMaterialContractStockPriceValueEditedEventArgs eventArgs);

        void OnAfterBatchWeightChanged();

        Task OnAfterSolutionChanged();

        Task OnAfterSiteFilterSelected(int siteId);

        Task OnAfterDimensionFilterSelected(int dimensionId);

        Task OnAfterDimensionChange();

        void RefreshOnNextActivate();

        void ClearSensitivity();

        void ClearPreviousSolution();

        void LoadConstraints(FormulaProjectMaterialStockConstraintCollection formulaProjectMaterialConstraints);
    }
}
