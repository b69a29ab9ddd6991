/*
 * Refreshes an included sub-recipe from its main formula, then recalculates it. The main formula
 * arrives as JSON in args.Json. The sub-recipe's included sub-recipes, included sub-products and
 * composition are overwritten from it, and its sub-formula changes are copied over. The entity is
 * then recalculated and its visual sensitivity computed.
 */
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaRefreshResultsIncludedSubRecipe))]
public class FormulaRefreshResultsIncludedSubRecipe : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // args.String picks the type to read: the Recipe type name gives a Recipe, and any other
        // value gives a Ration.
        Formula mainFormula = args.String == BestmixDomainType.Recipe.Name
                                  ? args.Json.FromJson<Recipe>()!
                                  : args.Json.FromJson<Ration>()!;

        Entity.IncludedSubRecipes.OverwriteFrom(mainFormula.IncludedSubRecipes);
        Entity.IncludedSubProducts.OverwriteFrom(mainFormula.IncludedSubProducts);
        // The composition comes from the main formula's sub-formula that has this entity's typed
        // id.
        Entity.Composition.OverwriteFrom(mainFormula.GetSubFormula(Entity.GetTypedId()).Composition);
        // The cast requires the entity to be a RecipeBase.
        SubFormulaChanges.CopySubFormulaChangesFromMainToSubFormula(mainFormula, (RecipeBase)Entity);

        var myArgs = new FormulaCalculateArg(false, Entity.RecalculateTotalTo100Percent);
        // The calculation runs after the copies, so it uses the refreshed data, and visual
        // sensitivity is computed from its result.
        await ExecuteSharedFunction(SharedFunction.FormulaCalculate, Entity, myArgs);

        FormulaCalculateVisualSensitivityHelper visualSensitivityHelper = new(BusinessServices);
        await visualSensitivityHelper.CalculateVisualSensitivity(Entity);

        return FunctionResponse.Ok();
    }
}
