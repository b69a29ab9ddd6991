/*
 * Builds and filters the multiblend materials-detail transfer grid for any row type that
 * implements the transfer row interface. CreateMaterialDetailsContext defines the columns, binds
 * the grid to MaterialsDetailRows and MaterialFilter through delegates, and attaches restriction
 * decorators to the consumption, minimum and maximum cells. ApplyMaterialFilter rebuilds
 * MaterialFilter from the chosen material view combined with SiteFilter, and the grid reads the
 * new value through its fixed-filter delegate. Of the two setting keys, the first supplies the
 * grid's layout settings and the second is passed to the base for the view filter.
 */
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;

public abstract class MultiblendMaterialsDetailTransferViewModel<TRow, TCollection>(
    NorrorelUserSettingKey materialsDetailGridSettingKey,
    NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey
) : MultiblendMaterialsDetailTransferViewModelBase<TRow, TCollection>(materialsDetailTransferViewFilterSettingKey),
    IMultiblendMaterialsDetailTransferViewModel<TRow, TCollection>
    where TRow : class, IMaterialsDetailTransferRow, new()
    where TCollection : NorrorelObservableCollection<TRow>
{
    /// <summary>
    /// Re-read from user settings on every access and not cached; when the setting has no stored
    /// value this falls back to 4 decimals.
    /// </summary>
    private int _compositionDecimals =>
        UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)
            ?.FromJson<int>() ?? 4;

    private int _consumptionDecimals =>
        UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)
            ?.FromJson<int>() ?? 4;

    /// <summary>
    /// Price and cost columns default to 2 decimals rather than 4 when no setting is stored.
    /// </summary>
    private int _priceValuesDecimals =>
        UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)
            ?.FromJson<int>() ?? 2;

    protected override NorrorelGridContext<TRow> CreateMaterialDetailsContext()
    {
        var context = new NorrorelGridContext<TRow>();

        // The checkbox is editable, and its callback passes the new value to
        // SetGlobalMaterialConstraintValue together with the property name, so an edit is applied
        // by field name.
        context.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true,
            arg => SetGlobalMaterialConstraintValue(nameof(IMaterialsDetailBaseTransferRow.Use), arg));

        context.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);

        context.AddFieldLabel(BestmixToken.Field_ToDimension, x => x.ToDimension);
        // The FromDimension column is added only when DimensionIdForFilter is -1; for any other
        // dimension id the column is left out of the grid.
        if (DimensionIdForFilter == -1)
            context.AddFieldLabel(BestmixToken.Field_FromDimension, x => x.FromDimension);

        // The same three properties are passed along with each of the three decorators below.
        Expression<Func<TRow, object>>[] properties =
            [x => x.VisualConsumption, x => x.VisualMinimum, x => x.VisualMaximum];
        context
            .AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, false, _consumptionDecimals)
            .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualAmountOnType"),
                properties);
        context
            .AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, _compositionDecimals,
                arg => SetGlobalMaterialConstraintValue(nameof(IMaterialsDetailTransferRow.VisualMinimum), arg))
            .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(IMaterialsDetailTransferRow.VisualMinimum)),
                properties);
        context
            .AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, _compositionDecimals,
                arg => SetGlobalMaterialConstraintValue(nameof(IMaterialsDetailTransferRow.VisualMaximum), arg))
            .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(IMaterialsDetailTransferRow.VisualMaximum)),
                properties);
        context.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, false, _priceValuesDecimals);
        context.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, false, _compositionDecimals);
        context.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, false, _compositionDecimals);
        context.AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualPrice, false, _priceValuesDecimals);

        // These are delegates rather than values, so the grid reads the current rows and filter
        // when it calls them, and a new MaterialFilter from ApplyMaterialFilter applies without
        // rebuilding the context.
        context.DynamicItems = () => MaterialsDetailRows;
        context.DynamicFixedFilter = () => MaterialFilter;
        context.EnableCustomRowColoring = true;
        context.UserSettings =
            (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(materialsDetailGridSettingKey);
        context.ShowAutoFilterRow = true;

        return context;
    }

    protected virtual NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        // The cast relies on the grid's rows being TRow, since the context is built as
        // NorrorelGridContext<TRow>; every decorated cell checks the row's consumption against its
        // minimum and maximum, with no outer limits.
        var currentRow = (TRow)x.CurrentRow;
        return CommonGridCellDecorators.RestrictionsDecorator(new(
            fieldName: fieldName,
            minimum: currentRow.VisualMinimum,
            maximum: currentRow.VisualMaximum,
            lowerLimit: null,
            upperLimit: null,
            value: currentRow.VisualConsumption,
            row: currentRow
        ));
    }

    public void ClearAllSensitivity()
    {
        // Calls ClearSensitivity for each row, and does nothing when MaterialsDetailRows is null.
        MaterialsDetailRows?.ForEach(ClearSensitivity);
    }

    protected static void ClearSensitivity(TRow row)
    {
    }

    protected override void ApplyMaterialFilter()
    {
        // When the view name matches none of the three views below, this filter gets no condition,
        // so only SiteFilter narrows the rows.
        NorrorelFilter<TRow> constraintFilter = new();

        if (MaterialViewName == BestmixMultiblendViewMaterials.WithConsumption.Name)
            constraintFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.WithConsumption, NorrorelFilterOperator.Equal,
                true);
        else if (MaterialViewName == BestmixMultiblendViewMaterials.Rejected.Name)
            constraintFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.Equal, true);
        else if (MaterialViewName == BestmixMultiblendViewMaterials.WithConstraints.Name)
            constraintFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasConstraint, NorrorelFilterOperator.Equal,
                true);

        // The site filter and the view condition are joined with And, so a row must pass both.
        MaterialFilter = new NorrorelFilter<TRow>(NorrorelBooleanOperator.And, SiteFilter, constraintFilter);
    }

    protected override List<BestmixMultiblendViewMaterials> GetMaterialViewFilterOptions()
    {
        // The swing view is left out of the options offered for this grid.
        return BestmixMultiblendViewMaterials.GetAllExceptSwing();
    }
}
