/*
 * Writes edits made to an included recipe back into the client-side multiblend state and
 * reinitializes the affected main recipes. It picks the dimension from the argument, or falls back
 * to the shared state's FirstDimensionId. Then it merges the editable constraints of the edited
 * recipe and of its non-cloned included sub-recipes into the dimension's formula data. Affected
 * recipe ids that resolve to valid main formulas have their Constraints phase cleared and are
 * initialized for optimization. Their typed ids are returned to the caller.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendApplyDataFromEditIncludedRecipe")]
public class RecipeMultiblendApplyDataFromEditIncludedRecipe : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendAfterProjectFormulasAdded requires RecipeMultiblendSharedState");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var arg = args.Json.FromJson<RecipeMultiblendApplyDataFromEditIncludedRecipeArg>();
        Ensure.That(arg != null, "SharedFunction RecipeMultiblendApplyDataFromEditIncludedRecipe requires RecipeMultiblendApplyDataFromEditIncludedRecipeArg");
        // Syncing happens after the argument is validated and before any dimension data is read.
        await sharedState.SyncDataForOptimization();

        // Despite the variable name, this holds FirstDimensionId and serves only as the fallback
        // dimension id.
        var firstMainRecipeId = sharedState.FirstDimensionId;

        // For example, a null ChangedInDimensionId means the first dimension's data is used.
        var currentDimensionId = arg.ChangedInDimensionId ?? firstMainRecipeId;
        var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);

        // The edited recipe is looked up by its Recipe typed id, and the result is assumed
        // present.
        var mainRecipe = dimensionData.Formulas.GetValueForKey(NorrorelTypedId.Create(BestmixDomainType.Recipe, arg.EditedRecipe.Id))!;
        // Merging happens before initialization, so the formulas initialized below see the merged
        // constraint values.
        MergeIncludedRecipesIntoSharedState(arg.EditedRecipe, mainRecipe, dimensionData);
        var entity = Entity;
        var formulaHelper = new FormulaDataHelper(BusinessServices);
        // Starting from an empty list means a null AffectedRecipeIds leads to no initialization
        // and an empty id list in the result.
        var affectedMainFormulas = new List<FormulaData>();
        if (arg.AffectedRecipeIds != null)
        {
            // Ids whose formula is not a valid main formula are dropped; the rest keep the order
            // of AffectedRecipeIds.
            affectedMainFormulas = arg.AffectedRecipeIds
                .Select(mainRecipeId => NorrorelTypedId.Create(BestmixDomainType.Recipe, mainRecipeId))
                .Select(dimensionData.Formulas.GetValueForKey)
                .Where(mainRecipe => mainRecipe.IsValidMainFormula)
                .ToList();
        }

        // After recipe change all current recalculation will happen on main recipes
        affectedMainFormulas.ForEach(mainRecipe => mainRecipe.InitializationPhase.ClearDirty(FormulaInitializationPhase.Constraints));

        await formulaHelper.InitializeRecipeModelsForOptimization(
            entity,
            affectedMainFormulas,
            dimensionData.Formulas,
            sharedState.GlobalFormulaRelatedData,
            dimensionData.DimensionFormulaRelatedData);

        // The returned ids are the filtered formulas' typed ids, not the raw AffectedRecipeIds.
        return FunctionResponse.Ok(new RecipeMultiblendApplyDataFromEditIncludedRecipeResult(affectedMainFormulas.Select(x => x.Model.TypedId).ToList()));
    }

    /// <summary>
    /// Merges editable constraints (percent and quantity) from included recipes into the shared state.
    /// Ensures the optimizer uses updated constraint values.
    /// </summary>
    private static void MergeIncludedRecipesIntoSharedState(Recipe mainRecipe, FormulaData formulaData, RecipeMultiblendDimensionData dimensionData)
    {
        // The edited recipe's constraints are merged into its formula data first, and then every
        // material constraint of that formula data has its type converted from main to include.
        FormulaDataHelper.MergeEditableRecipeConstraintsIntoFormulaData(mainRecipe, formulaData);
        formulaData.MaterialConstraints.ForEach(FormulaHelper.ConvertConstraintTypeFromMainToInclude);

        // Sub-recipes with a nonzero CloneFromId are skipped; e.g. subs with CloneFromId 0, 12 and
        // 0 lead to two merges.
        var includedRecipes = mainRecipe.IncludedSubRecipes
            .Where(sub => sub.CloneFromId == 0);
        foreach (var included in includedRecipes)
        {
            // Each included sub-recipe's formula data is looked up by its own typed id within the
            // same dimension.
            var includedFormulaData = dimensionData.Formulas.GetValueForKey(included.GetTypedId());
            FormulaDataHelper.MergeEditableRecipeConstraintsIntoFormulaData(included, includedFormulaData);
        }
    }
}
