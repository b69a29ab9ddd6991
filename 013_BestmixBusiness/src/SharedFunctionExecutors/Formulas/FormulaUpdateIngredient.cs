/*
 * Recalculates a formula after a change to one ingredient, whose id arrives as the integer
 * argument. Nothing is recalculated unless that id appears as an ingredient in the main
 * composition or in the composition of any included sub-formula; otherwise the method just returns
 * Ok. When it does match, related data is refreshed and the amounts, evaporation factor and
 * analysis are computed. Prices are then updated for that ingredient, descriptions and rounded
 * weights are set, and the optimization is marked invalid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaUpdateIngredient", false)]
public class FormulaUpdateIngredient : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The integer argument is the ingredient id and must be present.
        RequireCondition(args.Int.HasValue, "Id of ingredient must be provided");
        var ingredientId = args.Int.Value;

        // Both checks require IsIngredient, so a composition entry with the same id that is not an
        // ingredient does not trigger recalculation.
        if (Entity.Composition.Any(x => x.IsIngredient && x.Id == ingredientId) ||
            Entity.IncludedSubFormulas.SelectMany(x => x.Composition).Any(x => x.IsIngredient && x.Id == ingredientId))
        {
            var formulaHelper = new FormulaHelper(BusinessServices);
            await formulaHelper.RefreshFormulaRelatedData(Entity);

            var utils = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
            await utils.CalculateAmountsAbsolute(Entity);
            await utils.CalculateVisualAmountsFormulaAndSubRecipes(Entity);
            var formulaCache = Entity.FormulaRelatedData.FormulaCache;
            await utils.CalculateVisualAmountsMain(Entity, formulaCache, true);
            await utils.CalculateVisualAmountsExternalSumFormula(Entity);
            await formulaHelper.SetEvaporationFactor(Entity, Entity, formulaCache, true, true);
            await new FormulaHelper(BusinessServices).CalculateAnalysis(Entity, formulaCache);
            
            var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices, null, null);
            // Only this ingredient's price data is updated, and then all of the formula's prices
            // are recalculated.
            await formulaCalculatePricesHelper.UpdatePriceForIngredient(Entity, ingredientId);
            await formulaCalculatePricesHelper.CalculatePrices(Entity);

            // Overlay descriptions are set for the main formula first, followed by each included
            // sub-formula.
            var formulas = new List<Formula>() { Entity };
            formulas.AddRange(Entity.IncludedSubFormulas);
            await formulaHelper.SetIngedientOverlayDescriptionsForCustomer(formulas);
            
            var calculateProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(BusinessServices, Entity, Entity);
            // Passes null when the entity is not a RecipeBase.
            await calculateProductionPropertiesHelper.CalculateRoundedWeights((Entity as RecipeBase)?.ApplyProductionParameters);

            formulaHelper.SetOptimizationInvalid(Entity);
        }

        return FunctionResponse.Ok();
    }
}
