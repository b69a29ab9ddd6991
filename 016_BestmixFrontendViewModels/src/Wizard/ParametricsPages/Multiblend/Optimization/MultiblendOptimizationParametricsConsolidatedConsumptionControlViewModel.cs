/*
 * Shows the consolidated material consumption of a multiblend optimization parametrics result as a
 * grid with one column per step value. RebuildGrid builds the columns from the shared result's
 * step values. RepopulateRowsForGrid filters the shared rows to the chosen dimension and site,
 * formats each cell against its predecessor, swaps the rows into the observable collection and
 * restores the selection. The collection stays null until OnInitialized assigns it, so
 * repopulation depends on initialization having run first.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Parametrics.Multiblend;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization
{
    public class MultiblendOptimizationParametricsConsolidatedConsumptionControlViewModel : MultiblendOptimizationParametricsResultsControl
    {
        private readonly NorrorelUserSettingKey _gridUserSettingKey;
        /// <summary>
        /// Both precisions are read once in the constructor, so later setting changes are not
        /// picked up by this instance.
        /// </summary>
        private readonly int _consumptionDecimals;
        private readonly int _priceDecimals;
        private MultiblendOptimizationParametricsConsolidatedConsumptionRowCollection consolidatedConsumptionRowCollection;

        public MultiblendOptimizationParametricsConsolidatedConsumptionControlViewModel(
            SharedBlendOptimizationParametrics sharedState,
            NorrorelUserSettingKey gridUserSettingKey) : base(sharedState)
        {
            _gridUserSettingKey = gridUserSettingKey;
            var consumptionValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
            // A missing setting falls back to 4 decimals; a stored value is parsed as JSON, so a
            // stored "3" gives 3.
            _consumptionDecimals = consumptionValue == null ? 4 : consumptionValue.FromJson<int>();
            var priceValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            // Price precision falls back to 2 and serves both the info rows and the step column
            // headers.
            _priceDecimals = priceValue == null ? 2 : priceValue.FromJson<int>();
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_MaterialConsolidatedConsumption;

        public MultiblendOptimizationParametricsConsolidatedConsumptionRowCollection ConsolidatedConsumptionRowCollection
        {
            get => consolidatedConsumptionRowCollection;
            private set
            {
                if (consolidatedConsumptionRowCollection == value)
                    return;

                consolidatedConsumptionRowCollection = value;
                OnPropertyChanged(nameof(ConsolidatedConsumptionRowCollection));
            }
        }

        protected override void RebuildGrid()
        {
            // A fresh context replaces the old one, so the column count follows the current step
            // values.
            GridContext = CreateConsolidatedConsumptionContext(SharedState.OptimizationParametricsResult.StepValues);
        }

        protected override Task RepopulateRowsForGrid(int selectedDimensionId, int selectedSiteId, string valueOptionName)
        {
            // The selected material is captured before the rows are replaced, so the same material
            // can be reselected afterwards; with no context or no selection this is null.
            var selectedMaterialTypedId = GridContext?.SelectedItem is MultiblendOptimizationParametricsConsolidatedConsumptionRow selectedRow
                ? selectedRow.MaterialTypedId
                : null;

            // Info rows are kept for every dimension and site; other rows only when both ids
            // match.
            var consumptionRows = SharedState.OptimizationParametricsResult.ConsolidatedConsumptionRowCollection
                .Where(row => row.IsInfoRow || (row.DimensionId == selectedDimensionId && row.SiteId == selectedSiteId))
                .ToList();

            SetConsolidatedConsumptionVisualValues(consumptionRows, valueOptionName);

            ConsolidatedConsumptionRowCollection.ReplaceAll(consumptionRows);

            ResetSelectedRow(selectedMaterialTypedId);

            return Task.CompletedTask;
        }

        private void SetConsolidatedConsumptionVisualValues(List<MultiblendOptimizationParametricsConsolidatedConsumptionRow> consumptionRows, string valueOptionName)
        {
            foreach (var consumptionRow in consumptionRows)
            {
                // Info rows use price precision, all other rows consumption precision.
                consumptionRow.NrOfDecimals = consumptionRow.IsInfoRow ? _priceDecimals : _consumptionDecimals;

                // Cell i is given the raw Value of cell i−1, and the first cell gets 0.0 with
                // false for the fourth argument. For values 5, 5 and 7, the cells receive 0.0, 5
                // and 5.
                double? previousDifferentValue = 0.0;
                for (int i = 0; i < consumptionRow.ConsolidatedConsumptionValues.Count; i++)
                {
                    var consolidatedConsumptionValue = consumptionRow.ConsolidatedConsumptionValues[i];
                    consolidatedConsumptionValue.SetVisualValue(previousDifferentValue, valueOptionName, consumptionRow.NrOfDecimals, i != 0, !consumptionRow.IsStepsRow);
                    previousDifferentValue = consolidatedConsumptionValue.Value;
                }
            }
        }

        private void ResetSelectedRow(NorrorelTypedId? selectedMaterialTypedId)
        {
            if (GridContext == null)
            {
                return;
            }

            // The material is matched by typed id. If it is gone, the first row is chosen instead.
            // An empty collection leaves the selection null.
            var rowToSelect = selectedMaterialTypedId != null
                ? ConsolidatedConsumptionRowCollection.FirstOrDefault(row => row.MaterialTypedId == selectedMaterialTypedId)
                : null;

            rowToSelect ??= ConsolidatedConsumptionRowCollection.FirstOrDefault();

            GridContext.SelectedItem = rowToSelect;
            // Scrolling follows the assignment so that the newly selected row is the one brought
            // into view.
            GridContext.ScrollSelectedItemIntoView.Invoke();
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The collection is created here and is then filled in place by ReplaceAll on every
            // repopulation.
            ConsolidatedConsumptionRowCollection = [];
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
        }

        /// <summary>
        /// Maakt de grid context voor de geconsolideerde consumptieweergave aan.
        /// </summary>
        private NorrorelGridContext<MultiblendOptimizationParametricsConsolidatedConsumptionRow> CreateConsolidatedConsumptionContext(List<double> stepValues)
        {
            var result = new NorrorelGridContext<MultiblendOptimizationParametricsConsolidatedConsumptionRow>();

            result.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            result.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            result.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            result.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);

            // The four label columns added so far are fixed; the step columns added below are not.
            result.GridFields.ForEach(x => x.IsFixed = true);

            // When a second ingredient is set, headers are 1-based step numbers. Otherwise each
            // header is the step value in N format with price decimals, e.g. 12.5 with 2 decimals
            // gives "12.50".
            var firstColumnAsIndex = SharedState.FromTillStep.SecondIngredientId.HasValue;
            var format = $"N{_priceDecimals}";
            for (int i = 0; i < stepValues.Count; i++)
            {
                // A for-loop variable is shared across iterations, so the lambdas need this
                // per-iteration copy to read their own column rather than the final index.
                int iClosure = i;
                const bool prependTabs = false;
                result.AddFieldText(firstColumnAsIndex ? (i + 1).ToString().AsToken() : stepValues[i].ToString(format).AsToken(),
                        x => x.ConsolidatedConsumptionValues[iClosure].VisualValue,
                    prependTabs)
                    .WithDecorator<MultiblendOptimizationParametricsConsolidatedConsumptionRow>(arg => ParametricsBaseDecorator(iClosure, arg.CurrentRow.ConsolidatedConsumptionValues[iClosure].IsDifferent))
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithAlignment(NorrorelGridFieldAlignment.Right);
            }

            // Both delegates are evaluated when the grid asks, so rows replaced via ReplaceAll
            // show without rebuilding the context.
            result.DynamicTopItems = () => ConsolidatedConsumptionRowCollection.Where(x => x.IsInfoRow).ToList();
            result.DynamicItems = () => ConsolidatedConsumptionRowCollection;
            result.ShowAutoFilterRow = true;
            result.ShowFooter = false;
            // The grid layout is stored under the key passed to the constructor.
            result.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
            return result;
        }
    }
}
