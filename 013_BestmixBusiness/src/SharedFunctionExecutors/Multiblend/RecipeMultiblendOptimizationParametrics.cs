/*
 * Runs a parametric sweep on top of a finished standard multiblend optimization and turns the
 * results of each step into rows for a chart. Execute checks that it is running client side with
 * shared state, reads its argument from JSON, and picks one MultiblendOptimizer parametrics call
 * based on the target name. Each step result gives an x value (Step, and Step2 for two-variable
 * sweeps) and a price. These become a price row, plus two step rows for two-variable sweeps, in
 * both a plain and a consolidated collection. Material consumption rows are then added for each
 * dimension and site, converted to the consumption unit. For customer recipes, overlay
 * descriptions are filled in before the result is returned as a pass-through object.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.IngredientOverlays;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Parametrics.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;

[ExecutesSharedFunction("RecipeMultiblendOptimizationParametrics")]
public class RecipeMultiblendOptimizationParametrics : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Requires args.PassThroughObject to be a RecipeMultiblendSharedState and args.Json to hold a
    /// RecipeMultiblendOptimizationParametricsArg. The cast below throws InvalidCastException if
    /// the pass-through object has any other type.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels only as an in-memory object on the argument. This check rejects
        // any non-client context before the state is cast and used.
        Ensure.That(this.BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizationParametrics requires RecipeMultiblendSharedState");   
        var recipeMultiblendSharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        // The sweep settings come from JSON, while the shared state comes from the pass-through
        // object. The JSON is checked for null separately because deserialization can yield
        // nothing.
        var passThroughObject = args.Json.FromJson<RecipeMultiblendOptimizationParametricsArg>();
        Ensure.NotNull(passThroughObject, "SharedFunction RecipeMultiblendOptimizationParametrics requires RecipeMultiblendOptimizationParametricsArg");
        // The sweep starts from the solver state left by a standard optimization. If the last
        // optimization was of another type, the call fails here before any solving is done.
        Ensure.That(recipeMultiblendSharedState.GetSolverModelOptimizationType().IsStandard(), "SharedFunction RecipeMultiblendOptimizationParametrics should be called after standard optimization.");
        // Assigned once the unit converter is built after the sweep. It is nullable so that
        // multiplying a nullable Consumption by it yields null rather than throwing.
        double? factorConsumption;

        // One optimizer wraps the entity and the shared state, and exactly one of its parametrics
        // methods runs per call.
        var optimizer = new MultiblendOptimizer(this.BusinessServices, this.Entity, recipeMultiblendSharedState);
        RecipeMultiblendParametricsResult recipeMultiblendParametricsResults;
        // Each Minimum/Maximum or LowerLimit/UpperLimit pair runs the same optimizer call. The
        // ParametricsTarget itself is passed along so the optimizer can tell which bound is being
        // swept. Any name not listed falls to the default case and throws.
        switch (passThroughObject.ParametricsTarget.Name)
        {
            case nameof(BestmixMultiblendParametricsTarget.GlobalMarketMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalMarketMaterialMaximum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalStockMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalStockMaterialMaximum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockMaterialMaximum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMaximum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalConsolidatedMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalConsolidatedMaterialMaximum):
                // The global material targets are the only ones that pass both a dimension and a
                // site.
                recipeMultiblendParametricsResults = await optimizer.ParametricsGlobalMaterialConstraint(passThroughObject.MaterialTypedId, passThroughObject.DimensionId, passThroughObject.SiteId, passThroughObject.ParametricsTarget, passThroughObject.FromTillStep, passThroughObject.RecipeMultiblendOptimizeArg);
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialMaximum):
                // Consolidated local material targets are keyed by the main formula.
                recipeMultiblendParametricsResults = await optimizer.OptimizeRecipeMultiblendCostsParametrics(passThroughObject.MainFormulaTypedId, passThroughObject.MaterialTypedId, passThroughObject.RecipeMultiblendOptimizeArg, passThroughObject.FromTillStep, passThroughObject.ParametricsTarget);
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialMaximum):
                // Local material min/max targets are keyed by the material's parent formula, not
                // the main formula. The same call is used for the lower/upper limit targets below.
                recipeMultiblendParametricsResults = await optimizer.OptimizeRecipeMultiblendMinimumPriceParametrics(passThroughObject.MaterialParentFormulaTypedId, passThroughObject.MaterialTypedId, passThroughObject.RecipeMultiblendOptimizeArg, passThroughObject.FromTillStep, passThroughObject.ParametricsTarget);
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalNutrientMinimum):
            case nameof(BestmixMultiblendParametricsTarget.LocalNutrientMaximum):
                // Nutrient targets also pass the constraint type name, which selects the
                // constraint to sweep on the main formula.
                recipeMultiblendParametricsResults = await optimizer.OptimizeParametricsAsync(passThroughObject.MainFormulaTypedId, passThroughObject.NutrientId, passThroughObject.ConstraintTypeName, passThroughObject.RecipeMultiblendOptimizeArg, passThroughObject.FromTillStep, passThroughObject.ParametricsTarget);
                break;
            case nameof(BestmixMultiblendParametricsTarget.GlobalMarketPrice):
            case nameof(BestmixMultiblendParametricsTarget.GlobalStockPrice):
            case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockPrice):
                // Global price targets pass a site but no dimension, unlike the global material
                // constraints above.
                recipeMultiblendParametricsResults = await optimizer.ParametricsGlobalMaterialPrice(passThroughObject.MaterialTypedId, passThroughObject.SiteId, passThroughObject.ParametricsTarget, passThroughObject.FromTillStep, passThroughObject.RecipeMultiblendOptimizeArg);
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialLowerLimit):
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialUpperLimit):
                recipeMultiblendParametricsResults = await optimizer.OptimizeRecipeMultiblendMinimumPriceParametrics(passThroughObject.MaterialParentFormulaTypedId, passThroughObject.MaterialTypedId, passThroughObject.RecipeMultiblendOptimizeArg, passThroughObject.FromTillStep, passThroughObject.ParametricsTarget);
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalNutrientLowerLimit):
            case nameof(BestmixMultiblendParametricsTarget.LocalNutrientUpperLimit):
                recipeMultiblendParametricsResults = await optimizer.OptimizeParametricsAsync(passThroughObject.MainFormulaTypedId, passThroughObject.NutrientId, passThroughObject.ConstraintTypeName, passThroughObject.RecipeMultiblendOptimizeArg, passThroughObject.FromTillStep, passThroughObject.ParametricsTarget);
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialLowerLimit):
            case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialUpperLimit):
                recipeMultiblendParametricsResults = await optimizer.OptimizeRecipeMultiblendCostsParametrics(passThroughObject.MainFormulaTypedId, passThroughObject.MaterialTypedId, passThroughObject.RecipeMultiblendOptimizeArg, passThroughObject.FromTillStep, passThroughObject.ParametricsTarget);
                break;
            default:
                throw new ArgumentOutOfRangeException("This parametrics mode (Name) is not supported");
        }
        
        // The factor is one base unit expressed in the user's consumption unit system. Every base
        // consumption below is multiplied by it. For example, a factor of 0.001 would turn a base
        // consumption of 2500 into 2.5.
        var unitConverterConsumption = await UnitConverterFactory.BuildUnitConsumptionConverter(this.BusinessServices);
        factorConsumption = unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1);

        // x holds (Step, Step2) for each step result. Step2 is null in one-variable sweeps.
        var x = recipeMultiblendParametricsResults.RecipeMultiblendParametricsStepResults.Select(x => (x.Step, x.Step2)).ToList();
        // y is index-aligned with x, so x[j] and y[j] always describe the same step result.
        var y = recipeMultiblendParametricsResults.RecipeMultiblendParametricsStepResults.Select(x => x.MultiblendPrice).ToList();
        // A single step that carries a Step2 value is enough to treat the whole sweep as
        // two-variable.
        var doubleStep = x.Any(x => x.Item2.HasValue);

        //// add the multiblend rows to the results which are later displayed on a graph
        var priceConsumptionRowCollection = new MultiblendOptimizationParametricsConsumptionRowCollection();
        // These stay null in one-variable sweeps. The loop below adds values only to rows that
        // were created, so the null checks there are what keep the step rows optional.
        var stepMainIngredientIdRow = default(MultiblendOptimizationParametricsConsumptionRow);
        var stepSecondIngredientIdRow = default(MultiblendOptimizationParametricsConsumptionRow);
        if (doubleStep)
        {
            // The first step row is keyed by the swept material. The second is keyed by the
            // ingredient id that FromTillStep supplies for the second variable.
            stepMainIngredientIdRow = new MultiblendOptimizationParametricsConsumptionRow(passThroughObject.MaterialTypedId) { IsStepsRow1 = true };
            priceConsumptionRowCollection.Add(stepMainIngredientIdRow);
            stepSecondIngredientIdRow = new MultiblendOptimizationParametricsConsumptionRow(NorrorelTypedId.Create(BestmixDomainType.Ingredient, passThroughObject.FromTillStep.SecondIngredientId)) { IsStepsRow2 = true };
            priceConsumptionRowCollection.Add(stepSecondIngredientIdRow);
        }

        // The price row is always present. It is added after any step rows, so the step rows come
        // first in the collection.
        MultiblendOptimizationParametricsConsumptionRow priceRow = new() { IsPriceRow = true };
        priceConsumptionRowCollection.Add(priceRow);

        // The consolidated collection repeats the same step/price layout, so both chart variants
        // share identical x and price data.
        var priceConsolidatedConsumptionRowCollection = new MultiblendOptimizationParametricsConsolidatedConsumptionRowCollection();
        var stepMainIngredientIdConsolidatedRow = default(MultiblendOptimizationParametricsConsolidatedConsumptionRow);
        var stepSecondIngredientIdConsolidatedRow = default(MultiblendOptimizationParametricsConsolidatedConsumptionRow);
        if (doubleStep) 
        { 
            stepMainIngredientIdConsolidatedRow = new MultiblendOptimizationParametricsConsolidatedConsumptionRow(passThroughObject.MaterialTypedId) { IsStepsRow1 = true };
            priceConsolidatedConsumptionRowCollection.Add(stepMainIngredientIdConsolidatedRow);
            stepSecondIngredientIdConsolidatedRow = new MultiblendOptimizationParametricsConsolidatedConsumptionRow(NorrorelTypedId.Create(BestmixDomainType.Ingredient, passThroughObject.FromTillStep.SecondIngredientId)) { IsStepsRow2 = true };
            priceConsolidatedConsumptionRowCollection.Add(stepSecondIngredientIdConsolidatedRow);
        }

        MultiblendOptimizationParametricsConsolidatedConsumptionRow consolidatedPriceRow = new() { IsPriceRow = true };
        priceConsolidatedConsumptionRowCollection.Add(consolidatedPriceRow);

        // Every value uses Step as its x coordinate. For example, a step with Step 10, Step2 20
        // and price 5 adds (10,10) to the main step row, (10,20) to the second step row, and
        // (10,5) to both price rows.
        for (var j = 0; j < y.Count; j++)
        {
            if (stepMainIngredientIdRow is not null)
            { 
                stepMainIngredientIdRow.ConsumptionValues.Add(new MultiblendOptimizationParametricsValue(x[j].Item1, x[j].Item1));
            }
            if (stepSecondIngredientIdRow is not null)
            { 
                stepSecondIngredientIdRow.ConsumptionValues.Add(new MultiblendOptimizationParametricsValue(x[j].Item1, x[j].Item2));
            }

            priceRow.ConsumptionValues.Add(new MultiblendOptimizationParametricsValue(x[j].Item1, y[j]));
            
            if (stepMainIngredientIdConsolidatedRow is not null)
            { 
                stepMainIngredientIdConsolidatedRow.ConsolidatedConsumptionValues.Add(new MultiblendOptimizationParametricsValue(x[j].Item1, x[j].Item1));
            }
            if (stepSecondIngredientIdConsolidatedRow is not null)
            { 
                stepSecondIngredientIdConsolidatedRow.ConsolidatedConsumptionValues.Add(new MultiblendOptimizationParametricsValue(x[j].Item1, x[j].Item2));
            }
            consolidatedPriceRow.ConsolidatedConsumptionValues.Add(new MultiblendOptimizationParametricsValue(x[j].Item1, y[j]));
        }

        //// add composition values rows to the result which are later displayed on a graph
        var currentDimensionId = recipeMultiblendSharedState.CurrentDimensionId;
        // If the current dimension has a mapping, every dimension from FirstDimensionId onward is
        // charted. Otherwise only the current dimension is.
        var recipeMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(this.Entity);
        var mappedDimensionId = recipeMultiblendDimensionHelper.GetMappedDimensionId(currentDimensionId);
        List<int>? dimensionIds;
        if (mappedDimensionId.HasValue)
        {
            dimensionIds = recipeMultiblendDimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(recipeMultiblendSharedState.FirstDimensionId);
        }
        else
        {
            dimensionIds = new List<int>();
            dimensionIds.Add(currentDimensionId);
        }
        
        foreach (var dimensionId in dimensionIds)
        {   
            // The materials to chart are taken from the first step's composition only. A material
            // that shows up only in later steps gets no row. With no steps, or a null composition,
            // the list is empty and nothing is added.
            var row = recipeMultiblendParametricsResults.RecipeMultiblendParametricsStepResults.FirstOrDefault()?.MaterialComposition?.Where(x => x.DimensionId == dimensionId).ToList() ?? new();
            
            // Each distinct site within the dimension gets its own set of material rows.
            foreach (var siteId in row.Select(x => x.SiteId).Distinct().ToList())
            {
                var reducedListWithOneSite = row.Where(x => x.SiteId == siteId).Select(x => x.MaterialTypedId).ToList();
                // x and y come from the same list, so they are empty or non-empty together. The
                // check also skips sites whose material list is empty.
                if (y.IsNotNullOrEmpty() && x.IsNotNullOrEmpty() && reducedListWithOneSite.IsNotNullOrEmpty())  // require both, because this is a scatter chart
                {
                    var materialConsumptionRowCollection = new MultiblendOptimizationParametricsConsumptionRowCollection();
                    foreach (var typedId in reducedListWithOneSite)
                    {
                        // Each row carries its material, dimension and site, so the same material
                        // can appear once per dimension/site pair.
                        materialConsumptionRowCollection.Add(new MultiblendOptimizationParametricsConsumptionRow(typedId, dimensionId, siteId));
                    }

                    for (var j = 0; j < x.Count; j++)
                    {
                        var x_value = x[j].Item1;
                        // Step j's composition is filtered to the same dimension and site as the
                        // rows being filled.
                        var row2 = recipeMultiblendParametricsResults.RecipeMultiblendParametricsStepResults[j].MaterialComposition.Where(x => x.DimensionId == dimensionId && x.SiteId == siteId);
                        // Consumption is converted to the user unit here. ToDictionary throws if
                        // one step lists the same material twice for a single dimension and site.
                        var dict = row2.ToDictionary(x => x.MaterialTypedId, x => x.Consumption * factorConsumption);
                        foreach (var materialConsumptionRow in materialConsumptionRowCollection)
                        {
                            var consumption = dict.GetValueForKey(materialConsumptionRow.MaterialTypedId);
                            // Each material row gains exactly one value per step, which keeps
                            // every row the same length as x.
                            materialConsumptionRow.ConsumptionValues.Add(new MultiblendOptimizationParametricsValue(x_value, consumption));
                        }
                    }

                    // Material rows are appended after the step and price rows in the plain
                    // collection.
                    priceConsumptionRowCollection.AddRange(materialConsumptionRowCollection);
                }
            }
            
            // The consolidated composition goes through the same per-dimension, per-site build,
            // again based on the first step's material list.
            var consolidatedRow = recipeMultiblendParametricsResults.RecipeMultiblendParametricsStepResults.FirstOrDefault()?.ConsolidatedMaterialComposition?.Where(x => x.DimensionId == dimensionId).ToList() ?? new();
            foreach (var siteId in consolidatedRow.Select(x => x.SiteId).Distinct().ToList())
            {
                var reducedListWithOneSite = consolidatedRow.Where(x => x.SiteId == siteId).Select(x => x.MaterialTypedId).ToList();
                if (y.IsNotNullOrEmpty() && x.IsNotNullOrEmpty() && reducedListWithOneSite.IsNotNullOrEmpty())  // require both, because this is a scatter chart
                {
                    var consolidatedMaterialConsumptionRowCollection = new MultiblendOptimizationParametricsConsolidatedConsumptionRowCollection();
                    foreach (var typedId in reducedListWithOneSite)
                    {
                        consolidatedMaterialConsumptionRowCollection.Add(new MultiblendOptimizationParametricsConsolidatedConsumptionRow(typedId, dimensionId, siteId));
                    }

                    for (var j = 0; j < x.Count; j++)
                    {
                        var x_value = x[j].Item1;
                        // Here the consolidated composition of step j is read directly, without
                        // the null-conditional used when the material list was built.
                        var row2 = recipeMultiblendParametricsResults.RecipeMultiblendParametricsStepResults[j].ConsolidatedMaterialComposition.Where(x => x.DimensionId == dimensionId && x.SiteId == siteId);
                        // The same unit conversion applies. Duplicate materials for one dimension
                        // and site throw here as well.
                        var dict = row2.ToDictionary(x => x.MaterialTypedId, x => x.Consumption * factorConsumption);
                        foreach (var consolidatedConsumptionRow in consolidatedMaterialConsumptionRowCollection)
                        {
                            var consumption = dict.GetValueForKey(consolidatedConsumptionRow.MaterialTypedId);
                            consolidatedConsumptionRow.ConsolidatedConsumptionValues.Add(new MultiblendOptimizationParametricsValue(x_value, consumption));
                        }
                    }

                    // Consolidated material rows are appended after the consolidated step and
                    // price rows.
                    priceConsolidatedConsumptionRowCollection.AddRange(consolidatedMaterialConsumptionRowCollection);
                }
            }
    
        }
        
        // ensure material overlay names exist
        if (this.Entity.CustomerId != -1)
        {
            // Overlay descriptions are set only when CustomerId is not -1. Recipes with that value
            // keep their rows as built.
            var overlaysHelper = new OverlaysHelper(this.BusinessServices);
            // Both collections are passed in one sequence. The plain rows are filtered with
            // OfType, while the consolidated rows are concatenated as they are.
            await overlaysHelper.SetIngredientOverlayDescriptionsForCustomer(this.Entity.CustomerId, priceConsumptionRowCollection.OfType<IHasIngredientOverlayDescription>().Concat(priceConsolidatedConsumptionRowCollection));
        }

        
        // The x axis handed back is Step only. Step2 values are already carried in the second step
        // rows.
        var result = new RecipeMultiblendOptimizationParametricsResult(recipeMultiblendParametricsResults.StoppedAtMaxStepCount, x.Select(x => x.Item1).ToList(), priceConsumptionRowCollection, priceConsolidatedConsumptionRowCollection);
        
        // The result goes back as a pass-through object rather than JSON, so it stays on the
        // client side just like the shared state.
        return FunctionResponse.Ok(new FunctionArgument().WithPassThroughObject(result));
    }
}
