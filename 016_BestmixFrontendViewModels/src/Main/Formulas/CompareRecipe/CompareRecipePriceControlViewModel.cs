/*
 * View model for the price tab of the recipe comparison. It shows source total, target total,
 * absolute difference and percentage difference columns. RebuildGrid builds the grid context.
 * RepopulateRowsForGrid fetches rows through a shared function that receives the helper's shared
 * state, and replaces the row contents. ApplyFilter swaps in a new fixed filter, which the grid
 * reads through a delegate. The number of price decimals is read once from user settings when the
 * view model is constructed.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe
{
    public class CompareRecipePriceControlViewModel
        : CompareRecipeTabViewModelBase<CompareRecipePriceRowCollection, CompareRecipePriceRow>
    {
        private readonly NorrorelUserSettingKey _gridUserSettingKey;
        private readonly int _priceDecimals;

        public CompareRecipePriceControlViewModel(CompareRecipeViewModelHelper viewModelHelper,
            NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
        {
            _gridUserSettingKey = gridUserSettingKey;
            // If no price-decimals setting is stored, prices use 2 decimals.
            _priceDecimals = UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Price;

        protected override void RebuildGrid()
        {
            GridContext = CreatePriceContext();
        }

        protected override async Task RepopulateRowsForGrid()
        {
            // The JSON result is deserialized into the row collection type. Rows are replaced in
            // place, so the grid's DynamicItems delegate keeps pointing at the same collection.
            var functionResult = await ViewModelHelper.ExecuteFunctionPassingSharedState(
                Domain.SharedFunctions.SharedFunction.CompareFormulaGetRowsForPriceTab);
            var data = functionResult.Result.Json.FromJson<CompareRecipePriceRowCollection>();
            Rows.ReplaceAll(data);
        }

        public bool IsPriceVisible => Configuration.Settings.Price;

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Rows is created here when it is still null, so the grid's items delegate does not
            // return null before the first repopulation.
            if (Rows == null)
            {
                Rows = new CompareRecipePriceRowCollection();
            }
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
        }

        private NorrorelGridContext<CompareRecipePriceRow> CreatePriceContext()
        {
            var context = new NorrorelGridContext<CompareRecipePriceRow>();
            // Column visibility is given as delegates rather than fixed flags, so later changes to
            // IsPriceVisible or the difference visibility flags apply without rebuilding the
            // context.
            context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceTotalPrice,
                    false, _priceDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsPriceVisible);
            context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetTotalPrice,
                    false, _priceDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsPriceVisible)
                .WithHeaderImage(BestmixImage.CompareReport);
            context.AddFieldNumeric(
                    BestmixToken.Field_Difference, x => x.Difference,
                    false, numberOfDecimals: _priceDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible);
            // The percentage column always uses 2 decimals. If the price setting is 4, the three
            // price columns show 4 decimals while the percentage column still shows 2.
            context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.DifferencePerc, numberOfDecimals: 2).WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible);
            // Items and the fixed filter are supplied as delegates, so replacing Rows or
            // FixedFilter later is picked up by the existing context.
            context.DynamicItems = () => Rows;

            context.ShowAutoFilterRow = false;
            // Column layout settings are stored under the key passed to the constructor.
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
            context.DynamicFixedFilter = () => FixedFilter;

            return context;
        }
        
        /// <summary>
        /// A new filter is built on every call. An unrecognised option, or hidden prices, leaves it
        /// empty and removes any earlier restriction.
        /// </summary>
        public override void ApplyFilter(string compareRecipeFilterOption)
        {
            var fixedFilter = new NorrorelFilter<CompareRecipePriceRow>();

            if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
            {
                if (IsPriceVisible)
                {
                    // Under WithValues, a row stays when either the source or the target total
                    // price is non-null and non-zero.
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.SourceTotalPrice, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.SourceTotalPrice, NorrorelFilterOperator.IsNotEqual, 0);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.TargetTotalPrice, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.TargetTotalPrice, NorrorelFilterOperator.IsNotEqual, 0);
                }
            }
            else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
            {
                if (IsPriceVisible)
                {
                    // Under WithDifference, only rows whose difference is non-null and non-zero
                    // stay.
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Difference, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Difference, NorrorelFilterOperator.IsNotEqual, 0);
                }
            }

            FixedFilter = fixedFilter;
        }
    }
}
