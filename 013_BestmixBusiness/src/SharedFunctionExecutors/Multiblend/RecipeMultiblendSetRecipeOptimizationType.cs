/*
 * Sets the optimization type of the given main recipes on their project formulas for the current
 * dimension, found through the dimension mapping, and marks each as loaded. When the multiblend
 * has a minimum forecast, it also adds or removes a user-set marker per recipe and mapped
 * dimension, depending on the argument's flag. Nothing is awaited, so a completed task is
 * returned.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;

using DomainObject = Bestmix.Domain.DomainObjects;
namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetRecipeOptimizationType))]
public class RecipeMultiblendSetRecipeOptimizationType : BestmixSharedFunctionExecutor<DomainObject.Multiblend.RecipeMultiblend>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetRecipeOptimizationType requires RecipeMultiblendSharedState");
        Ensure.NotNull(args.Json, "SharedFunction RecipeMultiblendSetRecipeOptimizationType requires RecipeMultiblendSetRecipeOptimizationTypeArg");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var recipeMultiblendSetRecipeOptimizationTypeArg = args.Json.FromJson<RecipeMultiblendSetRecipeOptimizationTypeArg>();
        var newOptimizationType = recipeMultiblendSetRecipeOptimizationTypeArg.OptimizationTypeName;
        var isUserSetOptimizationType = recipeMultiblendSetRecipeOptimizationTypeArg.UserSetOptimizationType;
        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        var dimensionId = sharedState.CurrentDimensionId;
        // Project formulas and user-set markers are keyed by the mapped dimension id, not the
        // current one.
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

        // Read once before the loop, so every recipe in this call follows the same setting.
        var hasMinimumForecast = Entity.HasMinimumForecast;

        foreach (var mainRecipeTypedId in recipeMultiblendSetRecipeOptimizationTypeArg.MainRecipeTypedIds)
        {
            var formulaProjectFormula = dimensionHelper.GetProjectFormula(mappedDimensionId, mainRecipeTypedId);
            formulaProjectFormula.OptimizationTypeName = newOptimizationType;
            // Each changed recipe is reset to the Loaded optimization status together with its new
            // type.
            formulaProjectFormula.OptimizationStatusName = ((NorrorelEnum)BestmixFormulaOptimizationStatus.Loaded).Name;
            // Without a minimum forecast the user-set markers stay untouched, whatever the flag
            // says.
            if (hasMinimumForecast)
            {
                // The key is built for the lookup and is also the instance added when no marker
                // exists yet.
                var key = new FormulaProjectUserSetOptimizationType(mainRecipeTypedId, mappedDimensionId);
                var existingFormulaProjectUserSetOptimizationType = Entity.UserSetOptimizationTypes.GetByDomainKey(key.DomainKey);
                if (isUserSetOptimizationType)
                {
                    // Adding only when absent avoids a second marker for the same recipe and
                    // dimension.
                    if (existingFormulaProjectUserSetOptimizationType == null)
                    {
                        Entity.UserSetOptimizationTypes.Add(key);
                    }
                }
                else
                {
                    // A cleared flag removes an existing marker; with no marker there is nothing
                    // to remove.
                    if (existingFormulaProjectUserSetOptimizationType != null)
                    {
                        Entity.UserSetOptimizationTypes.Remove(existingFormulaProjectUserSetOptimizationType);
                    }
                }
            }
        }
        return FunctionResponse.OkTask();
    }
}
