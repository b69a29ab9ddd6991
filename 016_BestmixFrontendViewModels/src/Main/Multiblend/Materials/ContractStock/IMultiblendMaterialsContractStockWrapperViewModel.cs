/*
 * Declares the wrapper contract for the contract-stock tab. It shares the overview control's
 * refresh, filter, clearing and constraint-loading hooks, but has no selection event.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using System.Threading.Tasks;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock;

public interface IMultiblendMaterialsContractStockWrapperViewModel
{
    bool IsActive { get; }

    Task OnAfterEntityRefresh();

    Task SolutionAvailabilityChanged(bool available);

    /// <summary>
    /// Takes the same two strings as the overview control's FromDetailScreen method, but the name
    /// carries no detail-screen suffix.
    /// </summary>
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
