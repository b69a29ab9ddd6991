/*
 * Wraps a single market control view model, created in the constructor and made the active item,
 * and supplies the market navigation label. Every other public member passes its call and
 * arguments unchanged to that control, so the wrapper keeps no state of its own beyond the
 * reference. Task-returning members either hand back the control's task directly or await it, so
 * callers see the same completion and exceptions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;
public class MultiblendMaterialsMarketWrapperViewModel : ViewModelBase, IMultiblendMaterialsMarketWrapperViewModel
{
    public MultiblendMaterialsMarketWrapperViewModel(IMultiblendMaterialsController materialsController,
        RecipeMultiblendViewModelHelper viewModelHelper, NorrorelUserSettingKey materialsOverviewViewFilterSettingKey,
        NorrorelUserSettingKey materialsOverviewGridSettingKey, NorrorelUserSettingKey materialsDetailPerSiteGridSettingKey,
        NorrorelUserSettingKey materialsDetailTransferGridSettingKey,
        NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey, NorrorelUserSettingKey layoutControlUserSettingKey,
        bool showCompareWithProductionColumns, bool showCompareWithPreviousSolutionColumns, bool isMultiDimension, bool isMultiSite, bool calculateWithTransfer)
    {
        // All setting keys and display flags go straight to the inner control. The wrapper stores
        // none of them, so changing what the control needs only touches this call.
        var materialsMarketControl = new MultiblendMaterialsMarketControlViewModel(materialsController,
            viewModelHelper, materialsOverviewViewFilterSettingKey, materialsOverviewGridSettingKey,
            materialsDetailPerSiteGridSettingKey, materialsDetailTransferGridSettingKey,
            materialsDetailTransferViewFilterSettingKey, layoutControlUserSettingKey,
            showCompareWithProductionColumns, showCompareWithPreviousSolutionColumns, isMultiDimension, isMultiSite, calculateWithTransfer);
        // ActiveItem and MaterialsMarketControl refer to the same instance, so activation and the
        // forwarding members act on one control.
        ActiveItem = materialsMarketControl;
        MaterialsMarketControl = materialsMarketControl;
    }

    /// <summary>
    /// This override is the label used for the market navigation entry.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Market;

    public IMultiblendMaterialsMarketControlViewModel MaterialsMarketControl { get; }

    /// <summary>
    /// The child's task is returned as-is without awaiting, so the caller's await surfaces the
    /// child's exceptions.
    /// </summary>
    public Task OnAfterEntityRefresh() => MaterialsMarketControl.OnAfterEntityRefresh();

    public Task SolutionAvailabilityChanged(bool available) =>
        MaterialsMarketControl.SolutionAvailabilityChanged(available);

    public void OnGlobalMaterialMarketConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
    {
        MaterialsMarketControl.OnGlobalMaterialMarketConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
    }

    public void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs)
    {
        MaterialsMarketControl.OnMaterialsMarketPriceValueChanged(eventArgs);
    }

    public Task OnAfterSiteFilterSelected(int selectedSiteId) =>
        MaterialsMarketControl.OnAfterSiteFilterSelected(selectedSiteId);

    public Task OnAfterDimensionFilterSelected(int selectedDimensionId) =>
        MaterialsMarketControl.OnAfterDimensionFilterSelected(selectedDimensionId);

    public Task OnAfterDimensionChange() => MaterialsMarketControl.OnAfterDimensionChange();

    public void OnAfterBatchWeightChanged() => MaterialsMarketControl.OnAfterBatchWeightChanged();

    public Task OnAfterSolutionChanged() => MaterialsMarketControl.OnAfterSolutionChanged();

    /// <summary>
    /// Unlike the expression-bodied members, this one awaits, though the result for the caller is
    /// the same.
    /// </summary>
    public async Task OnAfterMaterialMarketPriceValueChanged(NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId)
    {
        await MaterialsMarketControl.OnAfterMaterialMarketPriceValueChanged(materialTypedId, siteId, mappedDimensionId);
    }

    /// <summary>
    /// Only marks the inner control; the refresh itself happens when that control is next
    /// activated.
    /// </summary>
    public void RefreshOnNextActivate()
    {
        MaterialsMarketControl.RefreshOnNextActivate();
    }

    public void ClearSensitivity() => MaterialsMarketControl.ClearSensitivity();

    public void ClearPreviousSolution() => MaterialsMarketControl.ClearPreviousSolution();

    /// <summary>
    /// The constraint collection is passed through by reference, without copying or filtering.
    /// </summary>
    public void LoadConstraints(FormulaProjectMaterialMarketConstraintCollection formulaProjectMaterialConstraints) =>
        MaterialsMarketControl.LoadConstraints(formulaProjectMaterialConstraints);
}
