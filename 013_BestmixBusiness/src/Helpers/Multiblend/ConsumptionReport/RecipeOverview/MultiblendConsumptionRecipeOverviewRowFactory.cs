/*
 * Builds the recipe overview rows of a multiblend consumption report. It picks the dimensions to
 * cover: all current and future dimensions from the first one when the multiblend is
 * multi-dimensional, otherwise only the current one. For each dimension it runs two shared
 * functions in turn, one to build the formula overview rows and one to update them, and reads each
 * result from JSON. It keeps the rows of the selected recipes and maps them to raw data sheet rows
 * labelled with the dimension's description. The rows of all dimensions are joined into one list
 * in dimension order.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Helpers.Multiblend.ConsumptionReport.RecipeOverview
{
    public class MultiblendConsumptionRecipeOverviewRowFactory
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        private readonly RecipeMultiblend               _multiblend;
        private readonly RecipeMultiblendSharedState    _multiblendSharedState;
        /// <summary>
        /// Built from the business services context and used only as a fallback source for the
        /// dimension description.
        /// </summary>
        private readonly WorkingDataSet                 _wds;
        private readonly RecipeMultiblendDimensionHelper _dimensionHelper;
        
        public MultiblendConsumptionRecipeOverviewRowFactory(RecipeMultiblend multiblend, RecipeMultiblendSharedState multiblendSharedState, IBestmixSharedBusinessServices businessServices)
        {
            _multiblend            = multiblend;
            _multiblendSharedState = multiblendSharedState;
            _businessServices      = businessServices;
            _wds                   = new WorkingDataSet(_businessServices.Context);
            _dimensionHelper       = new RecipeMultiblendDimensionHelper(_multiblend);
        }

        public async Task<List<MultiblendConsumptionRecipeOverviewRawDataSheetFactory.Row>> CreateRecipeOverviewRows(
            IReadOnlyCollection<int>             selectedRecipes, 
            int                                  dataLanguageId,
            RecipeMultiblendSharedState          multiblendSharedState)
        {
            // With one dimension, only the current dimension id is used and the first dimension id
            // is ignored.
            var dimensionIds = _multiblend.IsMultiDimension
                ? _dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(_multiblendSharedState.FirstDimensionId)
                : [_multiblendSharedState.CurrentDimensionId];

            // The per-dimension calls are started together and their awaits may overlap.
            // Task.WhenAll returns the results in the order of dimensionIds, so the flattened list
            // stays grouped by dimension in that order.
            var allRowsNested = await Task.WhenAll(dimensionIds.Select(dimensionId => CreateRecipeOverviewRowsForDimension(selectedRecipes, dataLanguageId, dimensionId)));
            
            return allRowsNested.SelectMany(rows => rows).ToList();
        }

        private async Task<List<MultiblendConsumptionRecipeOverviewRawDataSheetFactory.Row>> CreateRecipeOverviewRowsForDimension(
            IReadOnlyCollection<int> selectedRecipes, 
            int dataLanguageId,
            int currentDimensionId)
        {
            var funcArg = new RecipeMultiblendBuildFormulaOverviewRowsArg(currentDimensionId, dataLanguageId);
            // The shared state travels on the argument so that the shared function can use it.
            funcArg.PassThroughObject = _multiblendSharedState;
            
            var executionResult = await _businessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendBuildFormulaOverviewRows, _multiblend, funcArg);
            // The shared function returns its row collection as JSON, which is turned back into
            // typed rows here.
            var recipeOverviewRowCollection = executionResult.Result.Json.FromJson<RecipeMultiblendRecipeOverviewRowCollection>();

            // The update step takes the rows built above, so it must run after the build step and
            // on the same dimension.
            var funcArg2 = new RecipeMultiblendUpdateFormulaOverviewRowsArg(recipeOverviewRowCollection, currentDimensionId);
            funcArg2.PassThroughObject = _multiblendSharedState;
            
            var executionResult2 = await _businessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendUpdateFormulaOverviewRows, _multiblend, funcArg2);
            var updatedRecipeOverviewRowCollection = executionResult2.Result.Json.FromJson<RecipeMultiblendRecipeOverviewRowCollection>();
            
            // Resolved once per dimension, and every row of that dimension gets the same text.
            var dimensionDescription = GetDimensionDescription(currentDimensionId);
            
            // Rows whose Id is not in selectedRecipes are dropped, so an empty selection gives an
            // empty list for this dimension.
            return updatedRecipeOverviewRowCollection
                .Where(x => selectedRecipes.Contains(x.Id))
                .Select(recipeRow => new MultiblendConsumptionRecipeOverviewRawDataSheetFactory.Row
                {
                    Status             = recipeRow.Status,
                    Code               = recipeRow.Code,
                    Description        = recipeRow.Description,
                    ExtendedDescription= recipeRow.ExtendedDescription,
                    Site               = recipeRow.Site,
                    Customer           = recipeRow.Customer,
                    Version            = recipeRow.Version,
                    Type               = recipeRow.OptimizationType.TranslateToken.TokenTranslatedValue,
                    Forecast           = recipeRow.Forecast,
                    MbPrice            = recipeRow.PriceMultiblend,
                    SbPrice            = recipeRow.PriceSingleBlend,
                    MbSb               = recipeRow.PriceMultiMinusSingle,
                    Sequence           = recipeRow.DisplaySequence,
                    ProductPrice       = recipeRow.PriceProduct,
                    MbProd             = recipeRow.PriceMultiMinusProduct,
                    ProductCreatedOn   = recipeRow.ProductCreatedOn,
                    ArticleCode        = recipeRow.ArticleCode,
                    ArticleDescription = recipeRow.ArticleDescription,
                    DimensionDescription = dimensionDescription,
                    AnimalType         = recipeRow.AnimalType,
                }).ToList();
        }

        /// <summary>
        /// Get description of Dimension selected.
        /// </summary>
        private string GetDimensionDescription(int dimensionId)
        {
            // Returns an id of the dimension list, or null or -1 when the helper has no mapping
            // for this dimension.
            var mappedDimensionId = _dimensionHelper.GetMappedDimensionId(dimensionId);
            
            // With no mapping, the text falls back in order to the multiblend's own dimension,
            // then to the working data set's dimension, and last to the translated global label.
            if (mappedDimensionId == null
                || mappedDimensionId == -1)
            {
                if (_multiblend.DimensionId != null)
                {
                    return _multiblend.Dimension.DescriptionText;
                }
                else
                {
                    if (_wds.DimensionId != null)
                    {
                        return _wds.Dimension.DescriptionText;
                    }
                    else
                    {
                        return BestmixToken.UILabel_ProjectDimensionFilterGlobal.TokenTranslatedValue;
                    }
                }
            }
            else
            {
                // A mapped id is looked up in the cached dimension list, and that entry's
                // description is shown.
                return _businessServices.ListObjectCache.Get<ListDimension>(mappedDimensionId.Value).DescriptionText;
            }
        }
    }
}
