/*
 * Backs the multiblend market grid that lists materials per site and, optionally, per dimension.
 * It builds the grid's columns from constructor flags and a product feature permission. Edits to
 * Use, Min and Max are sent to the materials controller as global market constraint edits. Events
 * from elsewhere update the one matching row: a global constraint change goes back through the
 * controller, and a market price edit sets the row's price directly. The tab is shown only while a
 * solution is available, and this is checked again after each site or dimension filter change.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;

/// <summary>
/// Holds no rows itself; the base class owns the rows and filters, and this class adds
/// market-specific columns, event handling and visibility.
/// </summary>
public class MultiblendMaterialsMarketDetailPerSiteControlViewModel :
    MultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendMaterialMarketDetailPerSiteRow, RecipeMultiblendMaterialMarketDetailPerSiteRowCollection>,
    IMultiblendMaterialsMarketDetailPerSiteControlViewModel
{
    /// <summary>
    /// The three decimal counts are read from user settings once, in the constructor, and are fixed
    /// for the life of the view model.
    /// </summary>
    readonly int _compositionDecimals;
    readonly int _comsumptionDecimals;
    readonly int _priceValuesDecimals;
    readonly IMultiblendMaterialsController _controller;
    /// <summary>
    /// Key under which the grid's user setting is fetched or created in
    /// CreateMaterialDetailsContext.
    /// </summary>
    readonly NorrorelUserSettingKey _materialsDetailGridSettingKey;
    /// <summary>
    /// These three flags only decide which optional columns CreateMaterialDetailsContext adds.
    /// </summary>
    readonly bool _showDimensionColumns;
    readonly bool _showCompareWithProductionColumns;
    readonly bool _showCompareWithPreviousSolutionColumns;

    bool _solutionAvailable;
    bool _isVisible;
    NorrorelTranslateToken _materialDetailHeader;

    public MultiblendMaterialsMarketDetailPerSiteControlViewModel(
        IMultiblendMaterialsController materialsController,
        NorrorelUserSettingKey materialsDetailGridSettingKey,
        bool showDimensionColumns,
        bool showCompareWithProductionColumns,
        bool showCompareWithPreviousSolutionColumns)
    {
        _controller = materialsController;
        _materialsDetailGridSettingKey = materialsDetailGridSettingKey;
        _showDimensionColumns = showDimensionColumns;
        _showCompareWithProductionColumns = showCompareWithProductionColumns;
        _showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;

        // Both filters start at -1 before any site or dimension is selected.
        FormulaSiteIdForFilter = -1;
        DimensionIdForFilter = -1;
        MaterialDetailHeader = NorrorelTranslateToken.NullToken;

        // If the setting has no stored value, the null-conditional call skips FromJson and the
        // fallback applies, so composition and consumption default to 4 decimals and prices to 2.
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        _comsumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;
        _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
    }

    public bool SolutionAvailable
    {
        get => _solutionAvailable;
        private set
        {
            // The equality guard avoids raising a change notification when the value is unchanged.
            if (_solutionAvailable == value)
                return;

            _solutionAvailable = value;
            OnPropertyChanged(nameof(SolutionAvailable));
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        private set
        {
            if (_isVisible == value)
                return;

            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public NorrorelTranslateToken MaterialDetailHeader
    {
        get => _materialDetailHeader;
        set
        {
            // The static Equals also handles a null on either side.
            if (Equals(_materialDetailHeader, value))
                return;

            _materialDetailHeader = value;
            OnPropertyChanged(nameof(MaterialDetailHeader));
        }
    }

    /// <summary>
    /// Visibility depends only on solution availability; the filter handlers call this again but do
    /// not change the outcome.
    /// </summary>
    public void SetTabVisibility()
    {
        IsVisible = SolutionAvailable;
    }

    /// <summary>
    /// Runs synchronously and returns an already completed task.
    /// </summary>
    public Task SolutionAvailabilityChanged(bool available)
    {
        SolutionAvailable = available;
        SetTabVisibility();
        return Task.CompletedTask;
    }

    public override async Task OnAfterSiteFilterSelected(int selectedSiteId)
    {
        // The base handler runs first, and visibility is set again after it.
        await base.OnAfterSiteFilterSelected(selectedSiteId);
        SetTabVisibility();
    }

    public override async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
    {
        await base.OnAfterDimensionFilterSelected(selectedDimensionId);
        SetTabVisibility();
    }

    public override void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
    {
        // The event is ignored until the view model is initialized and active and has at least one
        // row.
        if (IsInitialized && IsActive && MaterialsDetailRows.IsNotNullOrEmpty())
        {
            // Rows are matched by domain key; if several match, only the first is updated, and if
            // none match nothing happens.
            var row = MaterialsDetailRows.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);

            if (row != null)
            {
                _controller.UpdateRowWithGlobalMarketConstraint(row, globalConstraintDomainKey);
            }
        }
    }

    public void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs)
    {
        if (IsInitialized && IsActive && MaterialsDetailRows.IsNotNullOrEmpty())
        {
            // A row is identified by material, site and dimension together; SingleOrDefault throws
            // if more than one row matches.
            var row = MaterialsDetailRows.SingleOrDefault(row =>
                row.MaterialTypedId == eventArgs.MaterialTypedId
                && row.SiteId == eventArgs.SiteId
                && row.DimensionId == eventArgs.DimensionId);

            if (row != null)
            {
                // Only the displayed price is set; the controller is not called.
                row.VisualPrice = eventArgs.VisualPrice;
            }
        }
    }

    public void OnGridControlGotFocus(INorrorelGridContext gridContext)
    {
        // Tells the controller that the per-site detail section of the market tab holds focus.
        _controller.SetMarketGridFocus(MaterialsMarketTabFocusedScreenSection.DetailPerSite, gridContext);
    }

    protected override NorrorelGridContext<RecipeMultiblendMaterialMarketDetailPerSiteRow> CreateMaterialDetailsContext()
    {
        var dto = new NorrorelGridContext<RecipeMultiblendMaterialMarketDetailPerSiteRow>();

        // The Use checkbox is editable, and each change is sent as a constraint edit under the
        // field name "Use".
        dto.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialMarketDetailPerSiteRow.Use), arg));
        dto.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);

        if (_showDimensionColumns)
        {
            dto.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);
        }

        // Availability is shown as a 16x16 image with its overlay at the top right and the row's
        // status text as tooltip.
        dto.AddFieldImage(BestmixToken.Field_Availability, x => x.MaterialAvailabilityImage, x => x.StatusTooltip, new ConvertNorrorelImageToImageSourceWithConditionalOverlay(NorrorelImageSize.Size16X16, NorrorelImageOverlayPosition.RightTop));
        // The lambdas after the decorator name the row properties that the price decoration reads.
        dto.AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualPrice, numberOfDecimals: _priceValuesDecimals)
            .WithDecorator<RecipeMultiblendMaterialMarketDetailPerSiteRow>(CreateMaterialPriceDecorator, x => x.VisualPrice, x => x.IsPriceOverlay, x => x.IngredientPriceSiteId, x => x.IngredientPriceCustomerId, x => x.IsPriceOverlay);
        dto.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, numberOfDecimals: _comsumptionDecimals);
        // The purchased cell is checked against the row's minimum and maximum, but the restriction
        // check receives the VisualAmountOnType name as its field name.
        dto.AddFieldNumeric(BestmixToken.Field_Purchased, x => x.VisualPurchased, numberOfDecimals: _comsumptionDecimals)
            .WithDecorator<RecipeMultiblendMaterialMarketDetailPerSiteRow>(x => MaterialRestrictionsDecorator(x, nameof(IMaterialsDetailPerRecipeRow<>.VisualAmountOnType)), x => x.VisualPurchased, x => x.VisualMinimum, x => x.VisualMaximum);

        // These columns reuse the consumption header and are marked by the previous-solution
        // header image.
        if (_showCompareWithPreviousSolutionColumns)
        {
            dto.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualPreviousSolutionConsumption, numberOfDecimals: _comsumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution);
            dto.AddFieldNumeric(BestmixToken.Field_Diff_Consumption, x => x.VisualConsumptionDiff, numberOfDecimals: _comsumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution);
        }

        // Production comparison columns appear only when the UseProducts feature is granted and
        // the constructor flag is set.
        if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
        {
            dto.AddFieldNumeric(BestmixToken.Field_ProductConsumption, x => x.VisualProductConsumption, numberOfDecimals: _comsumptionDecimals);
            dto.AddFieldNumeric(BestmixToken.Field_DiffProductConsumption, x => x.VisualProductConsumptionDiff, numberOfDecimals: _comsumptionDecimals);
        }

        // Min and Max are editable, use composition decimals, and send edits under their property
        // names; their restriction decoration reads the same three values as the purchased column.
        dto.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, _compositionDecimals, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialMarketDetailPerSiteRow.VisualMinimum), arg))
            .WithDecorator<RecipeMultiblendMaterialMarketDetailPerSiteRow>(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialMarketDetailPerSiteRow.VisualMinimum)), x => x.VisualPurchased, x => x.VisualMinimum, x => x.VisualMaximum);
        dto.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, _compositionDecimals, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialMarketDetailPerSiteRow.VisualMaximum), arg))
            .WithDecorator<RecipeMultiblendMaterialMarketDetailPerSiteRow>(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialMarketDetailPerSiteRow.VisualMaximum)), x => x.VisualPurchased, x => x.VisualMinimum, x => x.VisualMaximum);
        // Unlike the other price columns, cost per unit reads its decimals from settings each time
        // the grid is built, with the same default of 2.
        dto.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, numberOfDecimals: UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2);
        dto.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, numberOfDecimals: _compositionDecimals);
        dto.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, numberOfDecimals: _compositionDecimals);
        dto.AddFieldNumeric(BestmixToken.Field_LowerPrice, x => x.VisualLowerPrice, numberOfDecimals: _priceValuesDecimals);
        dto.AddFieldNumeric(BestmixToken.Field_UpperPrice, x => x.VisualUpperPrice, numberOfDecimals: _priceValuesDecimals);

        // Given as delegates so the grid reads the current rows and site filter each time.
        dto.DynamicItems = () => MaterialsDetailRows;
        dto.DynamicFixedFilter = () => SiteFilter;

        dto.EnableCustomRowColoring = true;
        dto.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(_materialsDetailGridSettingKey);
        dto.ShowAutoFilterRow = true;

        return dto;
    }

    /// <summary>
    /// The grid passes a cell value whose current row is cast to the market row type; the first
    /// argument to the helper is null.
    /// </summary>
    static NorrorelGridCellDecoration CreateMaterialPriceDecorator(RowCellValue x)
    {
        var row = (RecipeMultiblendMaterialMarketDetailPerSiteRow)x.CurrentRow;
        return DecorationHelper.MaterialPriceDecorator(null, row, x.CellValue);
    }

    protected override async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
    {
        // Conditional formatting is turned off for the whole edit, including the awaited
        // controller call.
        using (new ConditionalFormattingDisabler(MaterialsDetailContext))
        {
            // If the current row is not a market row, the edit is dropped.
            var row = arg.CurrentRow as RecipeMultiblendMaterialMarketDetailPerSiteRow;

            if (row != null)
            {
                var arguments = new RecipeMultiblendSetGlobalMaterialMarketConstraintValueArg(
                    row.MaterialTypedId,
                    false,
                    row.SiteId,
                    row.DimensionId,
                    fieldName,
                    arg.CellValue);

                // The controller finishes handling the edit before the row's sensitivity is
                // cleared.
                await _controller.OnGlobalMaterialMarketConstraintValueEdited(arguments, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.MarketPerSite);
                ClearSensitivity(row);
            }
        }
    }

    /// <summary>
    /// The row's minimum and maximum are the error bounds; no warning bounds are set.
    /// </summary>
    protected override NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        var row = (RecipeMultiblendMaterialMarketDetailPerSiteRow)x.CurrentRow;
        var minError = row.VisualMinimum;
        var maxError = row.VisualMaximum;
        double? maxWarning = null;
        double? minWarning = null;
        var purchased = row.VisualPurchased;

        // No optimization type is given for the check.
        return Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.RestrictionsDecorator(new(fieldName, minError, maxError, maxWarning, minWarning, purchased, row));
    }
}
