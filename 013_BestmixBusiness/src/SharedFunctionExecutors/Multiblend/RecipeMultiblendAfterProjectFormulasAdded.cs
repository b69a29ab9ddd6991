/*
 * Refreshes the client-side multiblend optimization state after formulas are added to a project.
 * It syncs the shared state, resets the dimension materials cache and clears sensitivity on every
 * Recipe formula in the current dimension. It then keeps the added ids that participate in the
 * current dimension's forecast and are non-fixed, non-manual main recipes. For batch projects
 * whose forecast list has Id -3, those recipes also get forecast values. Finally, only the kept
 * formulas are initialized for optimization, using global and dimension-level related data.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendAfterProjectFormulasAdded")]
public class RecipeMultiblendAfterProjectFormulasAdded : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state reaches this executor only through PassThroughObject, so the checks
        // stop the run outside a client context or when that object is missing.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendAfterProjectFormulasAdded requires RecipeMultiblendSharedState");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var addArg = args.Json.FromJson<RecipeMultiblendAfterProjectFormulasAddedArg>();
        Ensure.That(addArg != null, "SharedFunction RecipeMultiblendAfterProjectFormulasAdded requires RecipeMultiblendAfterProjectFormulasAddedArg");

        // Syncing comes before the current dimension id and its data are read, so every step below
        // works on the synced state.
        await sharedState.SyncDataForOptimization();
        var currentDimensionId = sharedState.CurrentDimensionId;
        var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);

        sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.ResetMaterialsForDimensions();
        var formulaHelper = new FormulaDataHelper(BusinessServices);

        // Recipe formulas are matched by comparing the domain type name of each key, not by
        // comparing the type object.
        foreach (var mainRecipe in dimensionData.Formulas
                     .Where(x => x.Key.DomainType.Name == BestmixDomainType.Recipe.Name)
                     .Select(x => x.Value))
        {
            formulaHelper.ClearSensitivity(mainRecipe);
        }

        var multiblendForecastHelper = new MultiblendForecastHelper(Entity, dimensionData.ForecastList);
        var recipeIdsThatParticipate = multiblendForecastHelper.GetMainRecipeIdsThatParticipate(currentDimensionId, true);
        // Ids are filtered by participation before lookup; e.g. AddedIds [5, 7, 9] with
        // participating {5, 9} and recipe 9 fixed leaves only recipe 5.
        var affectedFormulas = addArg.AddedIds
            .Where(recipeIdsThatParticipate.Contains)
            .Select(id => dimensionData.Formulas.GetValueForKey(NorrorelTypedId.Create(BestmixDomainType.Recipe, id)))
            .Where(x => x.Model.IsMainRecipe && !x.IsFixed && !x.IsManual)
            .ToList();

        if (Entity.IsBatchProject && dimensionData.ForecastList.Id == -3)
        {
            var forecastList = dimensionData.ForecastList;

            // Existing entries are keyed by typed id, so a recipe that already has a forecast
            // value is not added again, and the HashSet below drops duplicates among the added
            // ones.
            var existingForecastValues = forecastList.ForecastValues.Select(x => NorrorelTypedId.Create(x.FormulaTypeName, x.FormulaId)).ToHashSet();
            var addedForecastValues = affectedFormulas.Select(x => x.GetTypedId()).ToHashSet();
            // New entries are created with the fixed Value 1 and the same list id -3 as the list
            // they join.
            forecastList.ForecastValues.AddRange(
                addedForecastValues.Where(x => !existingForecastValues.Contains(x))
                    .Select(addedMainRecipe =>
                    new ForecastValue
                    {
                        ForecastListId = -3,
                        FormulaId = addedMainRecipe.Id,
                        FormulaTypeName = addedMainRecipe.DomainTypeName,
                        Value = 1,
                    }));
        }

        // Only the filtered formulas are initialized; when none participate, an empty list is
        // passed.
        await formulaHelper.InitializeRecipeModelsForOptimization(
            Entity,
            affectedFormulas,
            dimensionData.Formulas,
            sharedState.GlobalFormulaRelatedData,
            dimensionData.DimensionFormulaRelatedData);

        return FunctionResponse.Ok();
    }
}
