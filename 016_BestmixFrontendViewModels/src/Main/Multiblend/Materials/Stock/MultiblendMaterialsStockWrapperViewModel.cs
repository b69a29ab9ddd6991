/*
 * Hosts the stock materials control as its single active item and gives it the Stock navigation
 * label. The constructor passes every setting key and flag unchanged to a new stock control, and
 * each public member then forwards its call to that control with the same arguments. The wrapper
 * has no IsInitialized or detail checks of its own, so any such rule comes from the stock control.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;

public class MultiblendMaterialsStockWrapperViewModel
    : ViewModelBase, IMultiblendMaterialsStockWrapperViewModel
{
    /// <summary>
    /// All thirteen arguments go straight to the inner control in the same order; the wrapper keeps
    /// none of them.
    /// </summary>
    public MultiblendMaterialsStockWrapperViewModel(
        IMultiblendMaterialsController materialsController,
        RecipeMultiblendViewModelHelper viewModelHelper,
        NorrorelUserSettingKey materialsOverviewViewFilterSettingKey,
        NorrorelUserSettingKey materialsOverviewGridSettingKey,
        NorrorelUserSettingKey materialsDetailPerSiteGridSettingKey,
        NorrorelUserSettingKey materialsDetailTransferGridSettingKey,
        NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey,
        NorrorelUserSettingKey layoutControlUserSettingKey,
        bool showCompareWithProductionColumns,
        bool showCompareWithPreviousSolutionColumns,
        bool isMultiDimension,
        bool isMultiSite,
        bool calculateWithTransfer)
    {
        var materialsStockControl = new MultiblendMaterialsStockControlViewModel(
            materialsController,
            viewModelHelper,
            materialsOverviewViewFilterSettingKey,
            materialsOverviewGridSettingKey,
            materialsDetailPerSiteGridSettingKey,
            materialsDetailTransferGridSettingKey,
            materialsDetailTransferViewFilterSettingKey,
            layoutControlUserSettingKey,
            showCompareWithProductionColumns,
            showCompareWithPreviousSolutionColumns,
            isMultiDimension,
            isMultiSite,
            calculateWithTransfer
        );

        // The inner control becomes the active item, so activating this wrapper activates it
        // through the base view model.
        ActiveItem = materialsStockControl;

        MaterialsStockControl = materialsStockControl;
    }

    /// <summary>
    /// The token, not a literal string, supplies the navigation caption, so it can be translated.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Stock;

    public IMultiblendMaterialsStockControlViewModel MaterialsStockControl { get; }

    /// <summary>
    /// Task-returning members hand back the inner task without awaiting it, so callers wait for the
    /// stock control's own work and see its exceptions directly.
    /// </summary>
    public Task OnAfterEntityRefresh()
    {
        return MaterialsStockControl.OnAfterEntityRefresh();
    }

    public Task SolutionAvailabilityChanged(bool available)
    {
        return MaterialsStockControl.SolutionAvailabilityChanged(available);
    }

    /// <summary>
    /// Void members forward synchronously and return as soon as the inner call returns.
    /// </summary>
    public void OnGlobalMaterialStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
    {
        MaterialsStockControl.OnGlobalMaterialStockConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
    }

    public void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs)
    {
        MaterialsStockControl.OnMaterialsStockPriceValueChanged(eventArgs);
    }

    public Task OnAfterSiteFilterSelected(int selectedSiteId)
    {
        return MaterialsStockControl.OnAfterSiteFilterSelected(selectedSiteId);
    }

    public Task OnAfterDimensionFilterSelected(int selectedDimensionId)
    {
        return MaterialsStockControl.OnAfterDimensionFilterSelected(selectedDimensionId);
    }

    public Task OnAfterDimensionChange()
    {
        return MaterialsStockControl.OnAfterDimensionChange();
    }

    public void OnAfterBatchWeightChanged()
    {
        MaterialsStockControl.OnAfterBatchWeightChanged();
    }

    public Task OnAfterSolutionChanged()
    {
        return MaterialsStockControl.OnAfterSolutionChanged();
    }

    public void RefreshOnNextActivate()
    {
        MaterialsStockControl.RefreshOnNextActivate();
    }

    public void ClearSensitivity()
    {
        MaterialsStockControl.ClearSensitivity();
    }

    public void ClearPreviousSolution()
    {
        MaterialsStockControl.ClearPreviousSolution();
    }

    /// <summary>
    /// Stock constraints go to the stock control whatever its initialization state; the wrapper
    /// adds no filtering.
    /// </summary>
    public void LoadConstraints(FormulaProjectMaterialStockConstraintCollection formulaProjectMaterialConstraints)
    {
        MaterialsStockControl.LoadConstraints(formulaProjectMaterialConstraints);
    }
}
