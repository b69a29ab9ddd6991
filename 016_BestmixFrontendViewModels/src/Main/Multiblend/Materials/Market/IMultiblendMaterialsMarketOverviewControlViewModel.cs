/*
 * Declares the market materials overview control contract, parallel to the stock and
 * contract-stock overviews. It also has hooks for a material availability overlay change and for a
 * single material's market price change, identified by material, site and an optional mapped
 * dimension.
 */
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;

public interface IMultiblendMaterialsMarketOverviewControlViewModel
{
    Task OnAfterEntityRefresh();

    Task SolutionAvailabilityChanged(bool available);
    event EventHandler<SelectedMaterialChangedEventArgs> OnSelectedMaterialChanged;

    void OnGlobalMaterialMarketConstraintValueChangedFromDetailScreen(string eventSourceName, string globalConstraintDomainKey);

    void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs);

    void OnAfterBatchWeightChanged();
    Task OnAfterSolutionChanged();

    Task OnAfterSiteFilterSelected(int siteId);
    Task OnAfterDimensionFilterSelected(int dimensionId);
    Task OnAfterDimensionChange();

    /// <summary>
    /// Awaitable and parameterless, so an implementation gets no overlay details through this call.
    /// </summary>
    Task OnAfterMaterialAvailabilityOverlayChanged();
    /// <summary>
    /// mappedDimensionId is a nullable int, so a price change can be reported with no mapped
    /// dimension.
    /// </summary>
    Task OnAfterMaterialMarketPriceValueChanged(Norrorel.Framework.Core.NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId);
    void RefreshOnNextActivate();

    void ClearSensitivity();
    void ClearPreviousSolution();

    void LoadConstraints(FormulaProjectMaterialMarketConstraintCollection formulaProjectMaterialConstraints);
}
