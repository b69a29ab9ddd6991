/*
 * Sets the composition state name of the given main recipes in every dimension of the client-side
 * shared state, with extra work when the new state is Manual or Free. For each dimension it first
 * fetches stored compositions if the new state is Manual, then walks the requested recipes. Manual
 * recipes drop their global formula-related data, take a fetched composition as override and are
 * gathered for one optimization initialization per dimension. Free recipes resync their related
 * data with the main formula and get their material tree rebuilt. Recipes missing from a
 * dimension's formulas are skipped there.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Helpers;
using DomainObjects_Multiblend = Bestmix.Domain.DomainObjects.Multiblend;


namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetRecipeCompositionState))]
public class RecipeMultiblendSetRecipeCompositionState : BestmixSharedFunctionExecutor<DomainObjects_Multiblend.RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetRecipeCompositionState requires RecipeMultiblendSharedState");
        Ensure.NotNull(args.Json, "SharedFunction RecipeMultiblendSetRecipeCompositionState requires RecipeMultiblendSetRecipeCompositionStateArg");

        // The pass-through object must be a RecipeMultiblendSharedState; any other type makes this
        // cast throw.
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var setStateArgs = args.Json.FromJson<RecipeMultiblendSetRecipeCompositionStateArg>();
        var newCompositionStateName = setStateArgs.CompositionStateName;

        var dimensionIds = sharedState.Dimensions.GetDimensionIds;
        var formulaDataHelper = new FormulaDataHelper(BusinessServices, null);

        foreach (var dimensionId in dimensionIds)
        {
            // Collected per dimension so that all manual recipes of one dimension are initialized
            // together after the recipe loop.
            var fixedFormulasToInitialize = new List<FormulaData>();
            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
            // Empty unless the new state is Manual; it is built once per dimension, before the
            // recipe loop, so the loop can look compositions up by formula id.
            var compositionForRecipes = await TryGetCompositionValueCollectionsForRecipes(setStateArgs, dimensionData, dimensionId, newCompositionStateName);
            foreach (var mainRecipeTypedId in setStateArgs.MainRecipeTypedIds)
            {
                if (dimensionData.Formulas.TryGetValue(mainRecipeTypedId, out var mainFormula))
                {
                    // The name is stored for any requested state, including states that get no
                    // extra handling below.
                    mainFormula.Model.CompositionStateName = newCompositionStateName;
                    if (newCompositionStateName == ((NorrorelEnum)BestmixFormulaCompositionState.Manual).Name)
                    {
                        fixedFormulasToInitialize.Add(mainFormula);
                        // Clears this recipe's global related data for the current dimension
                        // before its model is initialized again after the loop.
                        FormulaDataMaterialTreeHelper.RemoveFormulaRelatedDataForMainRecipes(new List<int> { mainFormula.Id }, sharedState.GlobalFormulaRelatedData, dimensionId);
                        // Only recipes whose composition was fetched get an override; the others
                        // keep the composition they already had.
                        if (compositionForRecipes.TryGetValue(mainFormula.Id, out var compositionValue))
                        {
                            mainFormula.Model.CompositionOverride = compositionValue;
                        }
                    }

                    if (newCompositionStateName == ((NorrorelEnum)BestmixFormulaCompositionState.Free).Name)
                    {
                        // Brings the shared related data back in line with the main formula before
                        // its material tree is rebuilt.
                        FormulaDataMaterialTreeHelper.SyncFormulaRelatedDataWithMain(mainFormula, sharedState.GlobalFormulaRelatedData, dimensionId);
                        TryRebuildMaterialTree(mainRecipeTypedId, dimensionId, dimensionData, sharedState, mainFormula);
                    }
                }
            }

            // Skips the initialization call when no recipe in this dimension became manual.
            if (fixedFormulasToInitialize.Count > 0)
            {
                await formulaDataHelper.InitializeRecipeModelsForOptimization(Entity, fixedFormulasToInitialize, dimensionData.Formulas, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData);
            }
        }

        return FunctionResponse.Ok();
    }
    /// <summary>
    /// Returns composition collections keyed by recipe id, fetched with one API call for those
    /// requested recipes whose current composition exists but is empty; every other recipe is
    /// absent from the result.
    /// </summary>
    private async Task<Dictionary<int, CompositionValueCollection>> TryGetCompositionValueCollectionsForRecipes(RecipeMultiblendSetRecipeCompositionStateArg recipeMultiblendSetRecipeCompositionStateArg, RecipeMultiblendDimensionData dimensionData, int dimensionId,  string newCompositionStateName)
    {
        var compositionForRecipes = new Dictionary<int, CompositionValueCollection>();
        // States other than Manual use no stored composition, so the empty dictionary is returned
        // without any call.
        if (newCompositionStateName != ((NorrorelEnum)BestmixFormulaCompositionState.Manual).Name)
        {
            return compositionForRecipes;
        }

        var recipesToFetchCompositionFor = recipeMultiblendSetRecipeCompositionStateArg.MainRecipeTypedIds.Where(x =>
            {
                // A recipe missing from this dimension, or with a null composition, is not
                // fetched; only an existing but empty composition leads to a fetch.
                var composition = dimensionData.Formulas.GetValueForKey(x)?.Composition;
                if (composition == null)
                {
                    return false;
                }
                return composition.IsNullOrEmpty();
            }
        ).Select(x => x.Id).ToList();
        // Dimension id 0 is passed to the API call as null.
        int? dimId = dimensionId == 0 ? null : dimensionId;
        if (recipesToFetchCompositionFor.Any())
        {
            var recipeMultiblendSetRecipeCompositionArg = new RecipeMultiblendGetRecipeCompositionDataArg(recipesToFetchCompositionFor, dimId);
            var result = await BusinessServices.ExecuteFunction(Domain.ApiFunctions.ApiFunction.RecipeMultiblendGetRecipeCompositionData, Entity, recipeMultiblendSetRecipeCompositionArg);
            // A recipe returned without composition JSON maps to an empty collection, so it still
            // receives an override; a repeated id in the result would make ToDictionary throw.
            compositionForRecipes = result.Result.Json.FromJson<RecipeMultiblendGetRecipeCompositionDataResult>().Recipes.ToDictionary(x => x.Id, x => x.CompositionJson != null ? x.CompositionJson.FromJson<CompositionValueCollection>() : new CompositionValueCollection());
        }
        return compositionForRecipes;
    }
    /// <summary>
    /// Resolves the mapped dimension id for this dimension and rebuilds the material tree of the
    /// single given main formula.
    /// </summary>
    private void TryRebuildMaterialTree(NorrorelTypedId mainRecipeTypeId, int dimensionId, RecipeMultiblendDimensionData dimensionData,  RecipeMultiblendSharedState sharedState, FormulaData mainFormula)
    {
        int? mappedDimensionId = new Domain.Helpers.RecipeMultiblendDimensionHelper(Entity).GetMappedDimensionId(dimensionId);
        RecipeMultiblendDataHelper.RebuildMaterialTrees(dimensionId, mappedDimensionId, dimensionData, [mainFormula], sharedState, Entity, BusinessServices);
      }
}
