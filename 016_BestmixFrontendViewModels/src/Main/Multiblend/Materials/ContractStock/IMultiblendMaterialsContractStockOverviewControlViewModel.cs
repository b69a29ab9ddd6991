/*
 * Declares the contract for the contract-stock materials overview control and the byte-backed enum
 * naming the sections of that tab. Awaitable hooks cover entity refresh, solution changes, site
 * and dimension filter changes and solution availability. Synchronous hooks take constraint, price
 * and batch-weight edits, and an event reports material selection changes.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using System;
using System.Threading.Tasks;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock;

public interface IMultiblendMaterialsContractStockOverviewControlViewModel
{
    bool IsActive { get; }

    Task OnAfterEntityRefresh();

    Task SolutionAvailabilityChanged(bool available);
    /// <summary>
    /// Raised with SelectedMaterialChangedEventArgs; the wrapper interface for this tab declares no
    /// such event.
    /// </summary>
    event EventHandler<SelectedMaterialChangedEventArgs> OnSelectedMaterialChanged;

    void OnGlobalMaterialContractStockConstraintValueChangedFromDetailScreen(string eventSourceName, string globalConstraintDomainKey);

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

/// <summary>
/// Backed by byte, so each value fits one byte: None is 0 and the default of an unset field,
/// followed by Overview 1, DetailPerSite 2 and DetailTransfer 3.
/// </summary>
public enum MaterialsContractStockTabFocusedScreenSection : byte
{
    None,
    Overview,
    DetailPerSite,
    DetailTransfer
}
