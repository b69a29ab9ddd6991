/*
 * Defines a per-site grid of material consumption for a multiblend recipe. It configures the
 * grid's columns and forwards edits and focus changes to an injected materials controller. The
 * constructor fixes the display flags and reads decimal counts from user settings.
 * CreateMaterialDetailsContext then builds the grid from them. Edits to Use, Min and Max flow
 * through SetGlobalMaterialConstraintValue into a market or consumption constraint call on the
 * controller. Constraint changes raised elsewhere come back through
 * OnGlobalMaterialConstraintValueChanged, which asks the controller to refresh the matching row.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption;

public class MultiblendMaterialsConsumptionDetailPerSiteControlViewModel 
    : MultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendMaterialConsumptionDetailPerSiteRow, RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection>,
        IMultiblendMaterialsConsumptionDetailPerSiteControlViewModel
{
    /// <summary>
    /// Decimal count for the Min, Max, From and Till columns, not for the consumption columns.
    /// </summary>
    private readonly int _compositionDecimals;
    /// <summary>
    /// Decimal count shared by every consumption column: current, previous-solution, product and
    /// both diff columns.
    /// </summary>
    private readonly int _comsumptionDecimals;
    private readonly int _priceValuesDecimals;
    private readonly IMultiblendMaterialsController _controller;
    /// <summary>
    /// Key under which the grid's control settings are fetched or created when the grid context is
    /// built.
    /// </summary>
    private readonly NorrorelUserSettingKey _materialsDetailGridSettingKey;
    /// <summary>
    /// These flags are fixed at construction, so a different column set needs a new instance.
    /// </summary>
    private readonly bool _showDimensionColumns;
    private readonly bool _isShowingMarketValues;
    private readonly bool _showCompareWithProductionColumns;
    private readonly bool _showCompareWithPreviousSolutionColumns;

    /// <summary>
    /// Starts false and, in this class, only SetTabVisibility changes it; nothing here sets it back
    /// to false.
    /// </summary>
    public bool IsVisible { get; private set; } = false;

    public void SetTabVisibility()
    {
        IsVisible = true;
    }

    public MultiblendMaterialsConsumptionDetailPerSiteControlViewModel(
        IMultiblendMaterialsController materialsController,
        NorrorelUserSettingKey materialsDetailGridSettingKey,
        bool showDimensionColumns,
        bool isShowingMarketValues,
        bool showCompareWithProductionColumns,
        bool showCompareWithPreviousSolutionColumns)
    {
        _controller = materialsController;
        _materialsDetailGridSettingKey = materialsDetailGridSettingKey;
        _showDimensionColumns = showDimensionColumns;
        _isShowingMarketValues = isShowingMarketValues;
        _showCompareWithProductionColumns = showCompareWithProductionColumns;
        _showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;
        // If a setting is absent, GetValueForKey yields null and the ?. chain falls through to the
        // default. For example, with no consumption setting stored, _comsumptionDecimals becomes
        // 4, while the price count falls back to 2.
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)
            ?.FromJson<int>() ?? 4;
        _comsumptionDecimals = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)
                                   ?.FromJson<int>() ?? 4;
        _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)
                                   ?.FromJson<int>() ?? 2;
    }

    /// <summary>
    /// Ignores the change unless the view model is initialized and active and some row carries the
    /// changed domain key. This keeps an inactive tab from updating its rows.
    /// </summary>
    public override void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
    {
        if (IsInitialized && IsActive && MaterialsDetailRows.IsNotNullOrEmpty() &&
            MaterialsDetailRows.Any(row => row.DomainKey == globalConstraintDomainKey))
        {
            // Single throws if two rows share the domain key, so keys must be unique within
            // MaterialsDetailRows. The Any check above rules out the zero-match case.
            var rowWithChangedConstraints = MaterialsDetailRows.Single(row => row.DomainKey == globalConstraintDomainKey);
            _controller.UpdateRowWithGlobalConsumptionConstraint(rowWithChangedConstraints, globalConstraintDomainKey);
        }
    }

    public void OnGridControlGotFocus(INorrorelGridContext gridContext)
    {
        // Tells the controller that the per-site detail section of the consumption tab now holds
        // focus, passing along the grid that received it.
        _controller.SetConsumptionGridFocus(
            MaterialsConsumptionTabFocusedScreenSection.DetailPerSite,
            gridContext);
    }

    protected override NorrorelGridContext<RecipeMultiblendMaterialConsumptionDetailPerSiteRow> CreateMaterialDetailsContext()
    {
        // Fields are registered in the sequence below. Most are read-only on rows flagged
        // ProductOnlyMaterial, but the availability image column has no such rule.
        var materialsDetailContext = new NorrorelGridContext<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>();
        // The Use checkbox is editable, and each toggle is routed to
        // SetGlobalMaterialConstraintValue under the field name "Use".
        materialsDetailContext.AddFieldCheckBox(
                BestmixToken.Field_Use,
                x => x.Use,
                true,
                arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialConsumptionDetailPerSiteRow.Use), arg))
                    .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
        materialsDetailContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site)
                .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
        if (_showDimensionColumns)
        {
            materialsDetailContext.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension)
                .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
        }
        materialsDetailContext.AddFieldImage(BestmixToken.Field_Availability, x => x.MaterialAvailabilityImage, x => x.StatusTooltip, new ConvertNorrorelImageToImageSourceWithConditionalOverlay(NorrorelImageSize.Medium, NorrorelImageOverlayPosition.BottomRight));
        // Row properties handed to the price decorator together with the decorator itself. Both
        // price column variants use the same list.
        Expression<Func<RecipeMultiblendMaterialConsumptionDetailPerSiteRow, object>>[] priceDecoratorProperties =
        [
            x => x.VisualPrice,
            x => x.IsPriceOverlay,
            x => x.IngredientPriceSiteId,
            x => x.IngredientPriceCustomerId,
            x => x.IsPriceOverlay
        ];
        // The two branches differ only in the header token: both bind VisualPrice, use the price
        // decimal count and apply the same decorator.
        if (_isShowingMarketValues)
        {
            materialsDetailContext.AddFieldNumeric(BestmixToken.Field_MarketPrice, x => x.VisualPrice, numberOfDecimals: _priceValuesDecimals)
                .WithDecorator(CreateMaterialPriceDecorator, priceDecoratorProperties);
        }
        else
        {
            materialsDetailContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualPrice, numberOfDecimals: _priceValuesDecimals)
                .WithDecorator(CreateMaterialPriceDecorator, priceDecoratorProperties);
        }
        Expression<Func<RecipeMultiblendMaterialConsumptionDetailPerSiteRow, object>>[] decoratorReviewHack =
        [
            x => x.VisualConsumption,
            x => x.VisualMinimum,
            x => x.VisualMaximum
        ];
        // The consumption column is registered with false where Min and Max pass true and an edit
        // callback, so it takes no edits here. Its restriction decorator is keyed by the name
        // VisualAmountOnType rather than by a consumption property.
        materialsDetailContext.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, false,
                _comsumptionDecimals).WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(IMaterialsDetailPerRecipeRow<>.VisualAmountOnType)), decoratorReviewHack)
            .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
        // Both previous-solution columns share the consumption header token or a diff token and
        // are marked with the PreviousSolution header image.
        if (_showCompareWithPreviousSolutionColumns)
        {
            materialsDetailContext.AddFieldNumeric(
                    BestmixToken.Field_Consumption,
                    x => x.VisualPreviousSolutionConsumption,
                    false,
                    _comsumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution)
                .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
            materialsDetailContext.AddFieldNumeric(
                    BestmixToken.Field_Diff_Consumption,
                    x => x.VisualConsumptionDiff,
                    false,
                    _comsumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution)
                .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
        }
        // Product comparison columns need both the UseProducts feature permission and the
        // constructor flag; either one alone adds nothing.
        if (Permissions.HasFeature(BestmixFeature.UseProducts) &&
            _showCompareWithProductionColumns)
        {
            materialsDetailContext.AddFieldNumeric(
                    BestmixToken.Field_ProductConsumption, 
                    x => x.VisualProductConsumption,
                    false,
                    _comsumptionDecimals)
                .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
            materialsDetailContext.AddFieldNumeric(
                    BestmixToken.Field_DiffProductConsumption, 
                    x => x.VisualProductConsumptionDiff,
                    false,
                    _comsumptionDecimals)
                .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
        }
        // Min and Max are editable, and each edit passes its own property name as the field name.
        // They are formatted with the composition decimals, not the consumption decimals.
        materialsDetailContext.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, _compositionDecimals,
                arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialConsumptionDetailPerSiteRow.VisualMinimum), arg)).WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialConsumptionDetailPerSiteRow.VisualMinimum)), decoratorReviewHack)
            .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
        materialsDetailContext.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, _compositionDecimals
            , arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialConsumptionDetailPerSiteRow.VisualMaximum), arg)).WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialConsumptionDetailPerSiteRow.VisualMaximum)), decoratorReviewHack)
            .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
        // The cost-per-unit decimals are read from user settings here, each time the context is
        // built, with a fallback of 2.
        materialsDetailContext.AddFieldNumeric(
                BestmixToken.Field_CostUnit, 
                x => x.VisualCostPerUnit,
                numberOfDecimals: UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2)
            .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
        materialsDetailContext.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, false, _compositionDecimals)
            .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
        materialsDetailContext.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, false, _compositionDecimals)
            .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>(row => row.ProductOnlyMaterial);
        // Both delegates are evaluated on demand, so a replaced MaterialsDetailRows collection or
        // a changed SiteFilter is picked up without rebuilding the context.
        materialsDetailContext.DynamicItems = () => MaterialsDetailRows;
        materialsDetailContext.DynamicFixedFilter = () => SiteFilter;
        materialsDetailContext.EnableCustomRowColoring = true;
        materialsDetailContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialsDetailGridSettingKey);
        materialsDetailContext.ShowAutoFilterRow = true;
        return materialsDetailContext;
    }

    /// <summary>
    /// The cast throws if the grid hands over a row of another type. It relies on this decorator
    /// being attached only to this grid, whose rows are all
    /// RecipeMultiblendMaterialConsumptionDetailPerSiteRow. The row itself is passed as the price
    /// source, with no customer description.
    /// </summary>
    private static NorrorelGridCellDecoration CreateMaterialPriceDecorator(RowCellValue x)
    {
        var row = (RecipeMultiblendMaterialConsumptionDetailPerSiteRow)x.CurrentRow;
        return DecorationHelper.MaterialPriceDecorator(customerDescription: null, materialPriceValue: row, cellValue: x.CellValue);
    }

    protected override async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
    {
        // The disabler lives until the method ends, so conditional formatting stays off across the
        // awaited controller call. It is disposed even if that call throws.
        using var disableConditionalFormatting = 
            new ConditionalFormattingDisabler(MaterialsDetailContext);
        // Rows of any other type are ignored silently, and no controller call is made.
        if (arg.CurrentRow is RecipeMultiblendMaterialConsumptionDetailPerSiteRow materialRow)
        {
            // The market-values flag chosen at construction decides whether the edit becomes a
            // market constraint or a consumption constraint. Both arguments carry the same
            // material, site, dimension, field name and cell value.
            if (_isShowingMarketValues)
            {
                var arg2 = new RecipeMultiblendSetGlobalMaterialMarketConstraintValueArg(
                    materialRow.MaterialTypedId,
                    false,
                    materialRow.SiteId,
                    materialRow.DimensionId,
                    fieldName,
                    arg.CellValue);
                // The edit is tagged with the ConsumptionPerSite event source so the controller
                // knows which screen produced it.
                await _controller.OnGlobalMaterialMarketConstraintValueEdited(arg2, Bestmix.Domain.NorrorelEnums.RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ConsumptionPerSite);
            }
            else
            {
                var arg2 = new RecipeMultiblendSetGlobalMaterialConsumptionConstraintValueArg(
                    materialRow.MaterialTypedId,
                    false,
                    materialRow.SiteId,
                    materialRow.DimensionId,
                    fieldName,
                    arg.CellValue);
                await _controller.OnGlobalMaterialConsumptionConstraintValueEdited(arg2, Bestmix.Domain.NorrorelEnums.RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ConsumptionPerSite);
            }
        }
    }
}
