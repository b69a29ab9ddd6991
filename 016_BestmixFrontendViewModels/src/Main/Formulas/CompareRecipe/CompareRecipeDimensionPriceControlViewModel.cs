/*
 * Supplies the price tab of the recipe comparison. RepopulateRowsForGrid runs a shared function
 * with the helper's shared state and deserializes its JSON result into Rows. CreatePriceContext
 * builds a grid with one source total price column, then a target price, an absolute difference
 * and a percentage difference column for each dimension in the helper. The grid reads Rows,
 * FixedFilter and the difference visibility flags through delegates, so a new filter from
 * ApplyFilter reaches the grid without rebuilding the context.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public class CompareRecipeDimensionPriceControlViewModel :
    CompareRecipeTabViewModelBase<CompareRecipeDimensionPriceRowCollection, CompareRecipeDimensionPriceRow>
{
    #region Fields

    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    private readonly int _priceDecimals;

    #endregion Fields

    #region Constructor

    public CompareRecipeDimensionPriceControlViewModel(CompareRecipeViewModelHelper viewModelHelper,
        NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;

        // A missing setting makes `?.` yield null and `?? 2` falls back to two decimals. The value
        // is read once here, so it stays fixed for the life of this instance.
        _priceDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals
            .Name)?.FromJson<int>() ?? 2;
    }

    #endregion Constructor

    #region Properties

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Price;

    #endregion Properties

    #region Methods

    protected override void RebuildGrid()
    {
        GridContext = CreatePriceContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
        var result =
            await ViewModelHelper
                .ExecuteFunctionPassingSharedState(
                    SharedFunction.CompareRecipeDimensionGetRowsForPriceTab, null);

        // The shared function returns its rows as JSON inside Result, which is turned back into
        // the typed row collection before it replaces the grid's rows.
        var orderLines = result.Result.Json.FromJson<CompareRecipeDimensionPriceRowCollection>();

        Rows.ReplaceAll(orderLines);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // This runs after base initialization and keeps any collection the base already set, so
        // ReplaceAll and the grid's DynamicItems delegate have a collection to work on.
        Rows ??= new CompareRecipeDimensionPriceRowCollection();
    }

    #endregion Methods

    #region Grid Code

    private NorrorelGridContext<CompareRecipeDimensionPriceRow> CreatePriceContext()
    {
        var context = new NorrorelGridContext<CompareRecipeDimensionPriceRow>();

        context.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceTotalPrice, false,
                _priceDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false);

        // Each dimension adds three columns, so two dimensions give 1 + 2 × 3 = 7 columns. Each
        // lambda captures its own iteration's `dimension`, so each column reads TargetTotalPrices
        // under that dimension's Id.
        foreach (var dimension in ViewModelHelper.Dimensions)
        {
            context.AddFieldNumeric((dimension.Code + " - " + dimension.DescriptionText).AsToken(),
                    x => x.TargetTotalPrices[dimension.Id].TotalPrice, false, _priceDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithHeaderImage(BestmixImage.CompareReport);

            context.AddFieldNumeric(BestmixToken.Field_Difference,
                    x => x.TargetTotalPrices[dimension.Id].TotalPriceDifference, false, _priceDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible);

            // The percentage column always uses 2 decimals and ignores the user's price decimals
            // setting.
            context.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                    x => x.TargetTotalPrices[dimension.Id].TotalPriceDifferencePerc, false, 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible);
        }

        // Delegates are used instead of values so the grid reads the current Rows and FixedFilter
        // each time it asks.
        context.DynamicItems = () => Rows;
        context.ShowAutoFilterRow = false;
        context.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        context.DynamicFixedFilter = () => FixedFilter;

        return context;
    }

    #endregion Grid Code

    /// <summary>
    /// Every call builds a new filter and replaces the previous FixedFilter. Any option other than
    /// WithValues or WithDifference leaves a filter with no fields.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
	{
		var filter = new NorrorelFilter<CompareRecipeDimensionPriceRow>();

		if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
		{
            FilterOutZeroAndNullValues(filter, x => x.SourceTotalPrice);

            // This field is joined with Or to the conditions FilterOutZeroAndNullValues added for
            // the source price just above.
            filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetTotalPrice, NorrorelFilterOperator.Equal,
				true);
		}
		else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
		{
			filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceTotalPrice,
				NorrorelFilterOperator.Equal, true);
		}

		FixedFilter = filter;
	}
}
