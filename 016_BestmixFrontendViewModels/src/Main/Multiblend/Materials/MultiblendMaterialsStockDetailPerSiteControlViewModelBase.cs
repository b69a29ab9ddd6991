/*
 * Abstract view model that lays out and drives a per-site stock detail grid of multiblend
 * materials, built on a generic per-site material detail base. The constructor records which
 * optional column groups to show and reads decimal precision from user settings once.
 * CreateMaterialDetailsContext turns those choices into grid columns, binds rows and the site
 * filter as delegates, and attaches decorators to the price and min/max cells. Tab visibility
 * follows solution availability: SolutionAvailabilityChanged and both filter overrides update
 * state first and then call SetTabVisibility, which subclasses may override.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using System;
using Bestmix.Domain.Enums;
using Norrorel.Framework.DynamicQueries;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;

public abstract class
    MultiblendMaterialsStockDetailPerSiteControlViewModelBase : MultiblendMaterialsDetailPerSiteViewModelBase<
    RecipeMultiblendMaterialStockDetailPerSiteRow, RecipeMultiblendMaterialStockDetailPerSiteRowCollection>
{
    /// <summary>
    /// The three precision fields are read only in the constructor, so a later change to these user
    /// settings shows up only in a new instance.
    /// </summary>
    private readonly int _compositionDecimals;
    private readonly int _comsumptionDecimals;
    private readonly int _priceValuesDecimals;
    /// <summary>
    /// Key under which the grid's user layout settings are fetched or created when the grid context
    /// is built.
    /// </summary>
    private readonly NorrorelUserSettingKey _materialsDetailGridSettingKey;
    /// <summary>
    /// These three flags are only read in CreateMaterialDetailsContext, where each one adds or
    /// leaves out a group of columns.
    /// </summary>
    private readonly bool _showDimensionColumns;
    private readonly bool _showCompareWithProductionColumns;
    private readonly bool _showCompareWithPreviousSolutionColumns;
    private bool _solutionAvailable;
    private bool _isVisible;
    private NorrorelTranslateToken _materialDetailHeader;

    #region constructors

    /// <summary>
    /// Each subclass decides how to react when its grid control gets focus.
    /// </summary>
    public abstract void OnGridControlGotFocus(INorrorelGridContext gridContext);
    public MultiblendMaterialsStockDetailPerSiteControlViewModelBase(
        IMultiblendMaterialsController materialsController,
        NorrorelUserSettingKey materialsDetailGridSettingKey,
        bool showDimensionColumns, bool showCompareWithProductionColumns, bool showCompareWithPreviousSolutionColumns)
    {
        _materialsDetailGridSettingKey = materialsDetailGridSettingKey;

        _showDimensionColumns = showDimensionColumns;
        _showCompareWithProductionColumns = showCompareWithProductionColumns;
        _showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;

        FormulaSiteIdForFilter = -1;
        DimensionIdForFilter = -1;
        // The header starts as the null token rather than a null reference.
        MaterialDetailHeader = NorrorelTranslateToken.NullToken;

        // If a setting is missing, GetValueForKey gives null, ?. skips the JSON read and ?? falls
        // back, so composition and consumption use 4 decimals and prices use 2.
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        _comsumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;
        _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
    }

    #endregion

    #region properties

    /// <summary>
    /// The setter is private, so availability changes only through SolutionAvailabilityChanged; the
    /// equality check skips redundant change notifications.
    /// </summary>
    public bool SolutionAvailable
    {
        get => _solutionAvailable;
        private set
        {
            if (_solutionAvailable == value) return;
            _solutionAvailable = value;
            OnPropertyChanged(nameof(SolutionAvailable));
        }
    }

    /// <summary>
    /// The setter is protected so that subclasses overriding SetTabVisibility can apply their own
    /// rule.
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        protected set
        {
            if (_isVisible == value) return;
            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public NorrorelTranslateToken MaterialDetailHeader
    {
        get => _materialDetailHeader;
        set
        {
            // Static Equals handles a null current or new token without throwing.
            if (Equals(_materialDetailHeader, value)) return;
            _materialDetailHeader = value;
            OnPropertyChanged(nameof(MaterialDetailHeader));
        }
    }

    /// <summary>
    /// By default the tab is visible exactly when a solution is available; overrides can add
    /// further conditions.
    /// </summary>
    public virtual void SetTabVisibility() => IsVisible = SolutionAvailable;

    #endregion

    #region public methods

    /// <summary>
    /// The work is synchronous, and a completed task is returned so that async callers can await
    /// it.
    /// </summary>
    public Task SolutionAvailabilityChanged(bool available)
    {
        SolutionAvailable = available;
        SetTabVisibility();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The base call runs first, so the filter state is already updated when visibility is
    /// recomputed.
    /// </summary>
    public override async Task OnAfterSiteFilterSelected(int selectedSiteId)
    {
        await base.OnAfterSiteFilterSelected(selectedSiteId);
        SetTabVisibility();
    }

    public override async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
    {
        await base.OnAfterDimensionFilterSelected(selectedDimensionId);
        SetTabVisibility();
    }

    #endregion

    #region private methods

    /// <summary>
    /// Columns appear in the grid in the order of these Add calls, so moving a call moves its
    /// column.
    /// </summary>
    protected override NorrorelGridContext<RecipeMultiblendMaterialStockDetailPerSiteRow> CreateMaterialDetailsContext()
    {
        NorrorelGridContext<RecipeMultiblendMaterialStockDetailPerSiteRow> gridContext = new();

        // The Use checkbox is editable, and each edit is forwarded by field name to
        // SetGlobalMaterialConstraintValue.
        _ = gridContext.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true, x => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialStockDetailPerSiteRow.Use), x));


        _ = gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        if (_showDimensionColumns)
        {
            _ = gridContext.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);
        }

        // The price cell is decorated by CreateMaterialPriceDecorator, which is also given the
        // row's overlay flag and the site and customer of the ingredient price.
        _ = gridContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualPrice, isEditable: true, numberOfDecimals: _priceValuesDecimals)
      .WithDecorator<RecipeMultiblendMaterialStockDetailPerSiteRow>(CreateMaterialPriceDecorator,
          x => x.VisualPrice,
          x => x.IsPriceOverlay,
          x => x.IngredientPriceSiteId,
          x => x.IngredientPriceCustomerId,
          x => x.IsPriceOverlay
    );


        _ = gridContext.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, isEditable: true, numberOfDecimals: _comsumptionDecimals);

        if (_showCompareWithPreviousSolutionColumns)
        {
            // Both previous-solution columns sit next to the current consumption column, and the
            // first shares its header token, so only the header image tells them apart.
            _ = gridContext.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualPreviousSolutionConsumption, isEditable: true, numberOfDecimals: _comsumptionDecimals)
                      .WithHeaderImage(BestmixImage.PreviousSolution);
            _ = gridContext.AddFieldNumeric(BestmixToken.Field_Diff_Consumption, x => x.VisualConsumptionDiff, isEditable: true, numberOfDecimals: _comsumptionDecimals)
                      .WithHeaderImage(BestmixImage.PreviousSolution);
        }

        // Product comparison columns need both the UseProducts feature permission and the
        // constructor flag; either one alone is not enough.
        if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
        {
            _ = gridContext.AddFieldNumeric(BestmixToken.Field_ProductConsumption, x => x.VisualProductConsumption, isEditable: true, numberOfDecimals: _comsumptionDecimals);
            _ = gridContext.AddFieldNumeric(BestmixToken.Field_DiffProductConsumption, x => x.VisualProductConsumptionDiff, isEditable: true, numberOfDecimals: _comsumptionDecimals);
        }


        // Min and max use composition decimals, not consumption decimals, and each edit is
        // forwarded to SetGlobalMaterialConstraintValue under its own field name.
        _ = gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, _compositionDecimals,
                x => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialStockDetailPerSiteRow.VisualMinimum), x)
          )
          .WithDecorator<RecipeMultiblendMaterialStockDetailPerSiteRow>(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialStockDetailPerSiteRow.VisualMinimum))
                  , x => x.VisualConsumption, x => x.VisualMinimum, x => x.VisualMaximum);

        _ = gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, _compositionDecimals,
                x => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialStockDetailPerSiteRow.VisualMaximum), x)
          )
          .WithDecorator<RecipeMultiblendMaterialStockDetailPerSiteRow>(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialStockDetailPerSiteRow.VisualMaximum))
                  , x => x.VisualConsumption, x => x.VisualMinimum, x => x.VisualMaximum);

        // Here the price decimals setting is read again on each build instead of using the stored
        // field, with the same fallback of 2.
        _ = gridContext.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, isEditable: true,
                numberOfDecimals: UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2);
        // From, Till and the lower and upper price columns are read-only because their editable
        // argument is false.
        _ = gridContext.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, false, _compositionDecimals);
        _ = gridContext.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, false, _compositionDecimals);

        _ = gridContext.AddFieldNumeric(BestmixToken.Field_LowerPrice, x => x.VisualLowerPrice, false, _priceValuesDecimals);
        _ = gridContext.AddFieldNumeric(BestmixToken.Field_UpperPrice, x => x.VisualUpperPrice, false, _priceValuesDecimals);


        // Rows and the site filter are passed as delegates, so the grid reads the current
        // collection and filter each time instead of a copy taken at build time.
        gridContext.DynamicItems = () => MaterialsDetailRows;
        gridContext.DynamicFixedFilter = () => SiteFilter;
        gridContext.EnableCustomRowColoring = true;
        // The stored layout is fetched, or created on first use, under the key given to the
        // constructor.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialsDetailGridSettingKey);
        gridContext.ShowAutoFilterRow = true;
        return gridContext;
    }

    /// <summary>
    /// Static, and it casts CurrentRow directly, so it only works for grids whose rows are of this
    /// row type; the first argument to the helper is passed as null.
    /// </summary>
    private static NorrorelGridCellDecoration CreateMaterialPriceDecorator(RowCellValue x)
    {
        RecipeMultiblendMaterialStockDetailPerSiteRow row = (RecipeMultiblendMaterialStockDetailPerSiteRow)x.CurrentRow;
        return DecorationHelper.MaterialPriceDecorator(null, row, x.CellValue);
    }

    /// <summary>
    /// From and till are set to null, so the restriction check has only the row's minimum, maximum
    /// and consumption to work with.
    /// </summary>
    protected override NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        RecipeMultiblendMaterialStockDetailPerSiteRow row = (RecipeMultiblendMaterialStockDetailPerSiteRow)x.CurrentRow;

        double? minimum = row.VisualMinimum,
                maximum = row.VisualMaximum,
                from = null,
                till = null,
                cons = row.VisualConsumption;

        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, minimum, maximum, from, till, cons, row));
    }
    #endregion
}
