/*
 * Checks whether the Parametrics wizard can run on a multiblend recipe, client side only, and
 * returns five flags in one result object. It reads the caller's shared state and a JSON argument,
 * then walks the current dimension, or the current and later ones when it maps to a dimension. For
 * each dimension it gathers singleblend usage, repeated-recipe validation failures and pricelist
 * ids. It rebuilds the solver status if no solver model exists, so the optimal-status check can
 * read it. It also flags a zero global price that the application settings treat as an unavailable
 * ingredient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    /// <summary>
    /// Validates context before opening the Parametrics dialog: multiblend structure (singleblend FormulaProjectFormula rows,
    /// multiple occurrences), solver status after optimization, and negative-price settings for specific option types.
    /// </summary>
    [ExecutesSharedFunctionAttribute("RecipeMultiblendOptimizationParametricsWizardValidation")]
    public class RecipeMultiblendOptimizationParametricsWizardValidation : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state travels as PassThroughObject, which is not serialized, so only a
            // client context can have it.
            Ensure.That(BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject,
                "SharedFunction RecipeMultiblendOptimizationParametricsWizardValidation requires RecipeMultiblendSharedState");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var parametricsArg = args.Json.FromJson<RecipeMultiblendOptimizationParametricsWizardValidationArg>();
            Ensure.NotNull(parametricsArg,
                "SharedFunction RecipeMultiblendOptimizationParametricsWizardValidation requires RecipeMultiblendOptimizationParametricsWizardValidationArg");

            var hasRecipesTypeSingleblend = false;
            var isBlendOptimization = false;
            var isMultiDimensionWithSharedPricelist = false;
            var pricelistIds = new HashSet<int>();

            var recipeMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            var mappedDimensionId = recipeMultiblendDimensionHelper.GetMappedDimensionId(sharedState.CurrentDimensionId);
            // Choose which dimensions to check. A mapped current dimension yields the ordered list
            // from the first dimension's current and future dimensions; otherwise only the current
            // dimension id is checked.
            var dimensionIds = mappedDimensionId.HasValue
                ? recipeMultiblendDimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId)
                : [sharedState.CurrentDimensionId];

            foreach (var dimensionId in dimensionIds)
            {
                // The formulas are looked up by the loop's mapped dimensionId, so each pass gets the
                // project formula set of its own dimension, as do the forecast and formula data below.
                var projectFormulas = recipeMultiblendDimensionHelper.GetProjectFormulas(recipeMultiblendDimensionHelper.GetMappedDimensionId(dimensionId));
                // OR-assignment keeps the flag true once any dimension has a singleblend project
                // formula.
                hasRecipesTypeSingleblend |= projectFormulas.Any(x => x.OptimizationTypeName == BestmixMultiblendOptimizationType.Singleblend.Name);

                var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
                var forecastHelper = new MultiblendForecastHelper(Entity, dimensionData.ForecastList);
                // Keep only the main recipes that participate in the forecast and whose project
                // formula type is Multiblend or unset, so singleblend formulas drop out here.
                var recipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(dimensionId, false, false)
                    .Intersect(projectFormulas.Where(x => x.OptimizationTypeName == null || x.OptimizationTypeName == BestmixMultiblendOptimizationType.Multiblend.Name).Select(x => x.Id)).ToHashSet();

                var recipeResults = dimensionData.Formulas.Values
                    .Where(x => recipeIdsThatParticipate.Contains(x.Id))
                    .ToList();
                // The flag is set when the multiple-occurrence helper returns false for any
                // dimension. The error message it puts in its out value is discarded.
                isBlendOptimization |= !RecipeMultiblendDataHelper.ValidateMultipleOccurrencesOfRecipes(recipeResults,
                    hasFeatureMultiblendGold: false, hasFeatureIntegerOptimization: false, isBatchOptimization: true, isMultiDimension: Entity.IsMultiDimension,
                    dimensionData.DimensionFormulaRelatedData,
                    BestmixToken.ErrMsg_OptimizeMainUsedAsSubRecipe, BestmixToken.ErrMsg_OptimizeMultipleTimesSameRecipe, out _);

                // Pricelists are collected only for multi-dimension entities, and dimensions
                // without a pricelist add nothing to the set.
                if (Entity.IsMultiDimension &&
                    BusinessServices.ListObjectCache.Get<ListDimension>(dimensionId).PricelistId is { } pricelistId)
                {
                    pricelistIds.Add(pricelistId);
                }
            }

            if (Entity.IsMultiDimension)
            {
                // The set holds distinct ids, so fewer ids than dimensions sets the flag. Example:
                // three dimensions with pricelists 5, 5 and 7 give the set {5, 7}; 2 != 3 is true.
                // A dimension with no pricelist also lowers the count.
                isMultiDimensionWithSharedPricelist = dimensionIds.Count != pricelistIds.Count;
            }

            if (sharedState.SolverModel == null)
            {
                // With no solver model, the stored optimization type must be standard before the
                // status is rebuilt.
                Ensure.That(sharedState.GetSolverModelOptimizationType().IsStandard(),
                    "SharedFunction RecipeMultiblendOptimizationParametricsWizardValidation should be called after standard optimization.");
                var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState, null);
                // The rebuild must come before the status read below, which uses
                // ChangeManagement's current solver status.
                optimizer.EnsureSolverStatusRebuild();
            }

            // Both conditions must hold: the project status is Optimal, and the solver status is
            // still the base value.
            var isProjectOptimizationOptimal = sharedState.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Optimal &&
                                               sharedState.ChangeManagement.SolverStatus.CurrentValue() == MultiblendSolverStatus.UseBaseValue;

            // The flag is true only for the three global price targets, with a current value of
            // exactly 0, under the IngredientNotAvailable no-price setting.
            bool ingredientPriceNotAvailableWithNegativeValue =
                (parametricsArg.ParametricsTarget == BestmixMultiblendParametricsTarget.GlobalMarketPrice ||
                 parametricsArg.ParametricsTarget == BestmixMultiblendParametricsTarget.GlobalStockPrice ||
                 parametricsArg.ParametricsTarget == BestmixMultiblendParametricsTarget.GlobalContractStockPrice) &&
                parametricsArg.CurrentValue == 0 &&
                ApplicationSettings.RecipeNoIngredientPriceAction == BestmixPriceAction.IngredientNotAvailable;

            // The flags are passed positionally, so their order must match the result
            // constructor's parameter order.
            return FunctionResponse.Ok(new RecipeMultiblendOptimizationParametricsWizardValidationResult(
                hasRecipesTypeSingleblend,
                isBlendOptimization,
                isMultiDimensionWithSharedPricelist,
                isProjectOptimizationOptimal,
                ingredientPriceNotAvailableWithNegativeValue));
        }
    }
}
