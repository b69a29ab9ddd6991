/*
 * Turns multiblend alternative-solution results into view data and forwards solution actions
 * through the view-model helper. Each solution becomes a display item formatted with the fixed
 * price decimals and currency unit. Rebuilding the material bin allocation rows and selecting a
 * solution both call shared functions with the helper's shared state. The controller keeps only
 * settings captured at construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
    public class MultiblendAlternativeSolutionsController : IMultiblendAlternativeSolutionsController
    {
        private readonly int _priceValuesDecimals;
        private readonly string _currencyUnit;
        /// <summary>
        /// Nullable value, passed unchanged into the select argument on every SelectSolution call.
        /// </summary>
        private readonly double? _singleblendObjectiveValue;
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;

        public MultiblendAlternativeSolutionsController(
            double? singleblendObjectiveValue,
            RecipeMultiblendViewModelHelper viewModelHelper,
            int priceValuesDecimals,
            string currencyUnit)
        {
            _singleblendObjectiveValue = singleblendObjectiveValue;
            _viewModelHelper = viewModelHelper;
            _priceValuesDecimals = priceValuesDecimals;
            _currencyUnit = currencyUnit;
        }

        public bool IsMultiSiteType => _viewModelHelper.IsMultiSiteType;

        public bool IsMultiDimensionType => _viewModelHelper.IsMultiDimensionType;

        public Task<NorrorelObservableCollection<MultiblendAlternativeSolutionItem>> GetSolutionItems(
            RecipeMultiblendAlternativeSolutionsResult alternativeSolutionsResult)
        {
            // No asynchronous work happens here; the collection is wrapped in an already completed
            // task, keeping solution order, and an empty solution list gives an empty collection.
            return Task.FromResult(new NorrorelObservableCollection<MultiblendAlternativeSolutionItem>(
                alternativeSolutionsResult.RecipeMultiblendAlternativeSolutionResults
                    .Select(solution => new MultiblendAlternativeSolutionItem(solution, _priceValuesDecimals, _currencyUnit))));
        }

        public async Task<Dictionary<int, List<int>>> BuildMaterialBinAllocationRows(
            RecipeMultiblendMaterialBinAllocationRowCollection binAllocationRows,
            int solutionIndex,
            int selectedDimensionId)
        {
            // The shared function returns JSON, which is deserialized into the bin allocation
            // result; the argument carries the dimension id first, then the solution index.
            var result = (await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendBuildMaterialAlternativeSolutionsRows,
                new RecipeMultiblendBuildMaterialAlternativeSolutionsRowsArg(selectedDimensionId, solutionIndex))).Result.Json.FromJson<RecipeMultiblendBuildMaterialBinAllocationRowsResult>();

            // The caller's row collection is filled in place instead of returned, which leaves the
            // return value free for the constraint map.
            binAllocationRows.ReplaceAll(result.MaterialRows);

            // Maps each site id to its internal material constraint ids.
            return result.InternalMaterialConstraintIdsBySiteId;
        }

        public async Task SelectSolution(int solutionIndex)
        {
            // The call's result is ignored; only its effect on shared state matters.
            await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendSelectAlternativeSolution,
                new RecipeMultiblendSelectAlternativeSolutionArg(_singleblendObjectiveValue, solutionIndex));
        }
    }
}
