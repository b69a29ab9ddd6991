/*
 * Steps one material's global price (market, stock or contract stock) from a start value to an end
 * value, re-optimizing the multiblend at each price and collecting the blend price and constraint
 * results per step. It works on a clone of the recipe and temporarily overwrites the cached
 * PriceData of the material in every dimension that uses the first dimension's pricelist. A second
 * ingredient can be stepped alongside in proportion. Without a fixed step, each optimization's
 * sensitivity range gives the next price at which the solution changes. A finally block puts back
 * the original prices and recipe.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Solver;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.Trackers;
using Bestmix.Domain.Trackers.Multiblend;
using System.Linq.Dynamic.Core;
using System.Reflection.Emit;
using Bestmix.Business.Extensions;
using Bestmix.Business.Calculation;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Only runs on top of a finished optimization; each recorded step holds the stepped price(s),
    /// the resulting multiblend price and a snapshot of the material constraints.
    /// </summary>
    public async Task<RecipeMultiblendParametricsResult> ParametricsGlobalMaterialPrice(NorrorelTypedId materialTypedId, int siteId,BestmixMultiblendParametricsTarget parametricsTarget, FromTillStep fromTillStep, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg)
    {
        var result = new RecipeMultiblendParametricsResult();

        // Stepping needs a current optimal solution to start from, so a dirty or non-optimal state
        // returns an error token without touching any prices.
        if (_sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.AfterOptimization) || _sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Optimal)
        {
            result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_NoRestart);
            return result;
        }

        // Each entry keeps the cached PriceData together with its original price and price on
        // product, so SetPrice can scale and the finally block can restore them.
        var priceInfos = new List<(PriceData, double? ValueInPriceDimension, double? ValueInPriceOnProductDimension)>();
        var priceInfos2 = new List<(PriceData, double? ValueInPriceDimension, double? ValueInPriceOnProductDimension)>();
        // The original recipe is kept aside and a clone is optimized during stepping; the finally
        // block swaps the original back.
        var recipeMultiblend0 = _recipeMultiblend;
        _recipeMultiblend = _recipeMultiblend.Clone(); 
        _showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions = false;
        // Set once the prices can be stepped, so the restore below only re-initializes what was changed.
        Func<Task>? initializeStockConstraintHelper = null;
        try
        {

        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);

        var costsHelper = new CostsHelper(_businessServices, priceConverter);

        var optimizer = new Optimizer(_businessServices, unitConverter, priceConverter, _sharedState.ExternalConstraintsById,
            _sharedState.NutrientsById, _optimizationType, null, null, _recipeMultiblend.UseLocalLowerUpperLimits);

        var dimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);

        var currentDimensionId = _sharedState.CurrentDimensionId;

        int? ingredientPricelistId = null;

        List<int> dimensionIds = new();

        // Stock and contract stock prices are only read from the first dimension; market prices
        // cover the current dimension first and then the other selected dimensions.
        if (parametricsTarget == BestmixMultiblendParametricsTarget.GlobalStockPrice || parametricsTarget == BestmixMultiblendParametricsTarget.GlobalContractStockPrice)
        {
            dimensionIds.Add(_sharedState.FirstDimensionId);
        }
        else
        {
            dimensionIds.Add(currentDimensionId);
            if (_recipeMultiblend.IsMultiDimension)
            {
                dimensionIds.AddRange(_recipeMultiblend.DimensionSelections.Select(x => x.EntityId).Where(id => id != currentDimensionId));
            }
        }

        // The first id is the current dimension for market prices, or the first dimension for
        // stock targets; its pricelist decides which dimensions are stepped.
        var firstDimensionId = dimensionIds.First();
        // The material constraint read after each optimization is looked up with this mapped id,
        // not the raw dimension id.
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(firstDimensionId);

        // A second ingredient is only stepped when its id, start and end are all given; otherwise
        // every second-price value below stays null.
        var materialTypedId2 = (fromTillStep.SecondIngredientId != null &&
                                fromTillStep.SecondIngredientFrom != null &&
                                fromTillStep.SecondIngredientTill != null
            ? NorrorelTypedId.Create(BestmixDomainType.Ingredient, fromTillStep.SecondIngredientId)
            : null);

        foreach (var id in dimensionIds)
        {
            var dimensionData = await GetDimensionData(id);

            // The pricelist follows the target; a stock or contract stock target throws when the
            // dimension has no such pricelist, and any other target name is not handled.
            var dimensionPricelistId = parametricsTarget.Name switch
            {
                "GlobalMarketPrice" => dimensionData.IngredientPricelistId,
                "GlobalStockPrice" when
                    dimensionData.StockPricelistId.HasValue => dimensionData.StockPricelistId.Value,
                "GlobalStockPrice" => throw new Exception("No stock pricelist."),
                "GlobalContractStockPrice" when
                    dimensionData.ContractStockPricelistId.HasValue => dimensionData.ContractStockPricelistId.Value,
                "GlobalContractStockPrice" => throw new Exception("No contract stock pricelist."),
                _ => throw new NotImplementedException(
                    $"{parametricsTarget.Name} is not yet implemented")
            };

            // The loop starts with the first dimension, so the reference pricelist is set before
            // any comparison below.
            if (id == firstDimensionId)
            {
                ingredientPricelistId = dimensionPricelistId;
            }

            // Only dimensions on the same pricelist as the first one get their price changed; a
            // dimension with a different pricelist keeps its own price.
            if (dimensionPricelistId == ingredientPricelistId)
            {
                var currentPriceCache = dimensionData.DimensionFormulaRelatedData
                    .PricesCacheBySiteAndPriceListId;

                var priceInfo = currentPriceCache
                    .GetValueForKey(siteId)
                    ?.GetValueForKey(ingredientPricelistId.Value)
                    ?.GetValueForKey(materialTypedId);

                // A material with no cached price for this site and pricelist is skipped, leaving
                // nothing to step in that dimension.
                if (priceInfo != null)
                    priceInfos.Add((priceInfo, priceInfo.VisualPrice, priceInfo.VisualPriceOnProduct));

                if (materialTypedId2 != null)
                {
                    var priceInfo2 = currentPriceCache
                        .GetValueForKey(siteId)
                        ?.GetValueForKey(ingredientPricelistId.Value)
                        ?.GetValueForKey(materialTypedId2);

                    if (priceInfo2 != null)
                        priceInfos2.Add((priceInfo2, priceInfo2.VisualPrice, priceInfo2.VisualPriceOnProduct));
                }
            }
        }

        var from = fromTillStep.From;
        var till = fromTillStep.Till;
        var step = fromTillStep.Step;

        // The sign gives the direction of travel; a step entered with the wrong sign is turned
        // around, e.g. from 120 to 100 with step 5 becomes step -5.
        var sign = from <= till ? 1d : -1d;

        if (step != null) step = Math.Abs(step.Value) * sign;

        FormulaProjectMaterialConstraint? materialConstraint = null;
        double visualPriceCurrent = 0;
        double visualPriceNext = 0;
        var visualPrice = from;

        var from2 = materialTypedId2 != null ? fromTillStep.SecondIngredientFrom : null;
        var till2 = materialTypedId2 != null ? fromTillStep.SecondIngredientTill : null;

        // The second price moves by the same fraction of its range per step: from 100 to 120 step
        // 5 with a second range 10 to 20 gives 10/20*5 = 2.5, so the second prices run 10, 12.5,
        // 15, 17.5, 20.
        var secondStep = (materialTypedId2 != null
            ? (till2 - from2) / (till - from) * step
            : null);

        var sign2 = (from2 <= till2 ? 1d : -1d);

        double? visualPriceCurrent2 = from2 != null ? 0 : null;
        double? visualPriceNext2 = visualPriceCurrent2;
        var visualPrice2 = from2;

        // Small nudge used in sensitivity mode to push the price just past a breakpoint; it grows
        // tenfold from the second retry on.
        double priceStepTol = 1e-3;

        // Decides further down whether the recorded step snapshots the market constraints or the
        // material constraints.
        var applyConsumption = ApplyConsumption();

        int retryCount = 0;
        int count = 0;

        // The stepped price goes into every dimension's price cache that shares the pricelist; the
        // price on product keeps its ratio to the price.
        void SetPrice(List<(PriceData, double? ValueInPriceDimension, double? ValueInPriceOnProductDimension)> infos, double? price)
            => infos.ForEach(x =>
            {
                x.Item1.VisualPrice = price;
                // The price on product keeps its ratio to the price, e.g. original 200 and 250
                // with new price 220 gives 275; a zero or missing original price sets it equal to
                // the price.
                x.Item1.VisualPriceOnProduct = x.ValueInPriceDimension is { } p && p != 0 ? price * x.ValueInPriceOnProductDimension / p : price;
            });

        void SetPriceOfMaterial(double? price) => SetPrice(priceInfos, price);

        void SetPriceOfMaterial2(double? price)
        {
            if (materialTypedId2 != null)
            {
                SetPrice(priceInfos2, price);
            }
        }

        // The changed prices are carried into the objective of the solver model.
        async Task InitializeStockConstraintHelper()
        {
            if (parametricsTarget == BestmixMultiblendParametricsTarget.GlobalStockPrice)
            {
                await SetGlobalMaterialStockPrice(materialTypedId, siteId, false);
            }
            else if (parametricsTarget == BestmixMultiblendParametricsTarget.GlobalContractStockPrice)
            {
                await SetGlobalMaterialContractStockPrice(materialTypedId, siteId, firstDimensionId);
            }
            else
            {
                await SetGlobalMaterialMarketPrice(materialTypedId, siteId, firstDimensionId);
            }

            if (materialTypedId2 != null)
            {
                await SetGlobalMaterialMarketPrice(materialTypedId2, siteId, firstDimensionId);
            }
        }
        // Assigned only once the price lists are collected, so an exception earlier leaves it null
        // and the finally block skips the solver refresh.
        initializeStockConstraintHelper = InitializeStockConstraintHelper;

        // Re-optimizes with the changed prices; the material's constraint then gives the price range
        // in which the solution stays the same.
        async Task<RecipeMultiblendOptimizationResult> CalculateRecipeAndSetResult(bool calculateSensitivity)
        {
            var calculationResult = await RestartOrOptimizeMultiblend(recipeMultiblendOptimizeArg, priceConverter, costsHelper, dimensionHelper, optimizer, calculateSensitivity);
            // Read after every optimization; in sensitivity mode its UpperPrice or LowerPrice
            // gives the next breakpoint price.
            materialConstraint = _recipeMultiblend.MaterialConstraints.FirstOrDefault(x => x.MaterialTypedId == materialTypedId && x.SiteId == siteId && x.DimensionId == mappedDimensionId);
            return calculationResult;
        }

        // Runs until a step at the end price has been recorded and the next price lies beyond it,
        // or 50 steps are recorded. With from 100, till 120 and step 5 it records 100, 105, 110,
        // 115 and 120, then stops because 125 passes the end.
        do
        {
            visualPriceCurrent = visualPrice;
            visualPriceCurrent2 = visualPrice2;

            // In sensitivity mode an intermediate price sits on a breakpoint, so it is nudged just
            // past it, clamped to the end price so the last step lands exactly on it.
            if (step == null && visualPriceCurrent != from && visualPriceCurrent != till)
            {
                visualPrice = (visualPrice += priceStepTol * sign);

                if (till < from && visualPrice < till)
                {
                    visualPrice = visualPriceCurrent = till;
                }
                else if (till >= from && visualPrice > till)
                {
                    visualPrice = visualPriceCurrent = till;
                }
            }

            SetPriceOfMaterial(visualPrice);
            SetPriceOfMaterial2(visualPrice2);

            await InitializeStockConstraintHelper();

            // Sensitivity ranges are only calculated when there is no fixed step, because only
            // then do they choose the next price.
            var calculationResult =
                await CalculateRecipeAndSetResult(step == null);

            // An error from the optimization ends stepping; the results recorded so far are still
            // returned.
            if (calculationResult.GlobalResult != null)
            {
                break;
            }

            if (step == null)
            {
                if (till >= from)
                {
                    // Once the end is reached the next price is set one beyond it to end the loop;
                    // without a constraint the jump goes to 1e+99 and is clamped to the end price
                    // further down.
                    visualPriceNext = (visualPrice >= till ? visualPrice + 1 : Math.Max(visualPrice, materialConstraint?.UpperPrice ?? 1e+99));
                }
                else
                {
                    visualPriceNext = (visualPrice <= till ? visualPrice - 1 : Math.Min(visualPrice, materialConstraint?.LowerPrice ?? -1e+99));
                }
            }
            else
            {
                visualPriceNext = (visualPriceCurrent + step.Value);
                visualPriceNext2 = (visualPriceCurrent2 + secondStep);
            }

            // An intermediate next price within 0.01 of the current one would record nearly the
            // same point again, so this pass records nothing and the same price is retried with a
            // larger nudge.
            if (visualPriceCurrent != from && visualPriceCurrent != till && Math.Abs(visualPriceNext - visualPrice) < 0.01)
            {
                retryCount++;

                if (retryCount > 1)
                {
                    priceStepTol *= 10;
                }

                // The model is re-optimized slightly past the current price without sensitivity
                // before the retry; visualPrice itself stays unchanged for the next pass.
                SetPriceOfMaterial(visualPrice + .1 * sign);
                await InitializeStockConstraintHelper();
                await CalculateRecipeAndSetResult(false);

                // hieronder geen continue
            }
            else
            {
                count++;
                retryCount = 0;

                // count only rises here, so retries never count towards the 50-step limit.
                result.RecipeMultiblendParametricsStepResults.Add((!applyConsumption
                        ? RecipeMultiblendParametricsStepResult.CreateResult(
                            visualPrice,
                            visualPrice2,
                            calculationResult.MultiblendPrice ?? 0,
                            currentDimensionId,
                            _recipeMultiblend.MaterialMarketConstraints,
                            _recipeMultiblend.ConsolidatedMaterialConstraints)
                        : RecipeMultiblendParametricsStepResult.CreateResult(
                            visualPrice,
                            visualPrice2,
                            calculationResult.MultiblendPrice ?? 0,
                            currentDimensionId,
                            _recipeMultiblend.MaterialConstraints,
                            _recipeMultiblend.ConsolidatedMaterialConstraints))
                );
                
                // The next price is clamped so the loop always records a step exactly at the end
                // price, e.g. 118 plus step 5 becomes 120.
                visualPrice = visualPriceNext;

                if (visualPrice * sign > till * sign)
                {
                    visualPrice = till;
                }

                visualPrice2 = visualPriceNext2;

                // With no second ingredient, both sides are null and the comparison is false, so
                // the second price stays null.
                if (visualPrice2 * sign2 > till2 * sign2)
                {
                    visualPrice2 = till2;
                }
            }
        } while (count < 50 && (Math.Abs(visualPriceCurrent - till) >= 0.0001 || visualPriceNext * sign <= till * sign));

        result.StoppedAtMaxStepCount = (count == 50);
        }
        finally
        {

        // Every changed PriceData gets its original price and price on product back, even when
        // stepping failed part way.
        foreach (var valueTuple in priceInfos)
        {
            valueTuple.Item1.VisualPrice = valueTuple.ValueInPriceDimension;
            valueTuple.Item1.VisualPriceOnProduct = valueTuple.ValueInPriceOnProductDimension;
        }

        foreach (var valueTuple in priceInfos2)
        {
            valueTuple.Item1.VisualPrice = valueTuple.ValueInPriceDimension;
            valueTuple.Item1.VisualPriceOnProduct = valueTuple.ValueInPriceOnProductDimension;
        }

        // The restored prices are pushed into the solver again only when stepping got far enough
        // to change them, after which the state is marked optimal and clean again.
        if (CanRestart(false) && initializeStockConstraintHelper != null)
        {
            await initializeStockConstraintHelper();
            _sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Optimal;
            _sharedState.ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.AfterOptimization); // restore
        }

        // The original recipe and its alternative-solutions setting replace the clone used during
        // stepping.
        _recipeMultiblend = recipeMultiblend0;
        _showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions;
        }
        // Set on every path that reaches this point, including a failed or broken-off stepping
        // run.
        _sharedState.SensitivityCalculated = true;

        return result;
    }
}
