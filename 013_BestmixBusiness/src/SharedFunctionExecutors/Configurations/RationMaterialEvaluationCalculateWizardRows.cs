/*
 * Computes the material evaluation wizard rows for a ration held in the function argument. It
 * collects the material ids of the configuration's evaluation ingredients and gets their visual
 * prices from the MaterialEvaluationCalculateVisualPricesForAddedIngredients shared function, run
 * against the ration. It then computes shared evaluation data and fills either the
 * pre-optimization fields or, with constraint-satisfaction optimization, the post-optimization
 * fields.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.MaterialEvaluation;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction("RationMaterialEvaluationCalculateWizardRows")]
public class RationMaterialEvaluationCalculateWizardRows : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var argObj = args.Json.FromJson<FormulaCalculateMaterialEvaluationRowsArg<Ration>>();

        var ration = argObj.Formula;

        // Both checks run before ration members are used below; the pricelist id is needed because
        // the price executor reads its Value when building lookup keys.
        RequireCondition(ration is not null, "ration cannot be null!");
        RequireCondition(ration.FormulaIngredientPricelistId.HasValue,
            "formulaIngredientPricelistId cannot be null!");

        var shouldPerformMaterialEvaluationOptimization = argObj.ShouldOptimizationBePerformed;
        var shouldRecalculateStorageLossVisualValues = argObj.ShouldRecalculateStorageLossVisualValues;

        await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices);

        var unitCompositionConverter =
            await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

        var materialEvaluationHelper = new MaterialEvaluationHelper(BusinessServices, Entity.Settings);

        // Only ids from the configuration's evaluation ingredient collection are priced, so
        // ingredients missing from it get no entry in the dictionary.
        var materialIds = Entity.Settings.MaterialEvaluationIngredientCollection.Select(x => x.MaterialId).ToList();

        // The ration is passed as the entity, so the temporary constraints are added to and
        // removed from the ration, not from this configuration.
        var response = await ExecuteSharedFunction(SharedFunction.MaterialEvaluationCalculateVisualPricesForAddedIngredients, ration,
            new FormulaCalculateIngredientVisualPricesArg(materialIds, ration.FormulaIngredientPricelistId,
                                            ration.SiteId, ration.CustomerId));
        
        var ingredientPricesDictionary =
            response.Result.Json.FromJson<Dictionary<int, MaterialEvaluationVisualPriceData>>();

        // The shared data is computed once, before the branch, using the ration's site and
        // customer and the storage-loss recalculation flag.
        await materialEvaluationHelper.CalculateSharedDataForMaterialEvaluation(unitCompositionConverter,
            ration.SiteId, ration.CustomerId, shouldRecalculateStorageLossVisualValues);

        FunctionResponse calculationResponse;
        // With optimization, the helper's own response is returned; without it, only
        // pre-optimization fields are filled and a plain Ok is returned.
        if (shouldPerformMaterialEvaluationOptimization)
        {
            calculationResponse = await materialEvaluationHelper.CalculatePostOptimizationMaterialEvaluationFields(ration,
                ingredientPricesDictionary, ration.CustomerId, OptimizationType.ConstraintSatisfaction);
        }
        else
        {
            materialEvaluationHelper.CalculatePreOptimizationMaterialEvaluationFields(
                ingredientPricesDictionary);
            calculationResponse = FunctionResponse.Ok();
        }

        return calculationResponse;
    }
}
