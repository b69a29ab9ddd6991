/*
 * Declares the stock materials overview control contract. Its member set has the same shape as the
 * contract-stock overview, with stock-specific price event args and stock constraint collections.
 */
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;

public interface IMultiblendMaterialsStockOverviewControlViewModel
{
    bool IsActive { get; }

    Task OnAfterEntityRefresh();

    Task SolutionAvailabilityChanged(bool available);
    /// <summary>
    /// Raised with SelectedMaterialChangedEventArgs; the stock wrapper interface declares no
    /// matching event.
    /// </summary>
    event EventHandler<SelectedMaterialChangedEventArgs> OnSelectedMaterialChanged;

    void OnGlobalMaterialStockConstraintValueChangedFromDetailScreen(string eventSourceName, string globalConstraintDomainKey);

    void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs);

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
