/*
 * Stores the dosing-place split for one ingredient on a recipe: the ingredient id comes from the
 * argument's Int and the rows come from its Json. Execute first merges the rows into the recipe's
 * entry for that ingredient. It then strips rows that have no percentage, and finally drops the
 * whole entry if nothing is left, so this call never leaves an empty entry on the recipe.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(AssignDosingPlacesToFormula))]
public class AssignDosingPlacesToFormula : BestmixSharedFunctionExecutor<RecipeBase>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var ingredientId = args?.Int;
        // A null args also leaves ingredientId without a value, so this check covers both a
        // missing argument and a missing Int.
        RequireCondition(ingredientId.HasValue, "Ingredient id must be provided!");

        var dosingPlaceValues = args.Json.FromJson<NorrorelObservableCollection<DosingPlaceValue>>();

        var ingredientDP = SetDosingPlaceValues(dosingPlaceValues, ingredientId.Value);
        // Cleanup runs after the merge so it also prunes a freshly added entry; e.g. incoming rows
        // 30, 0 and null leave only the 30 row, while rows 0 and null leave none, so the entry is
        // removed below.
        RemoveEmptyDosingPlaces(ingredientDP);

        if (ingredientDP.DosingPlaceValues.Any() == false)
        {
            Entity.DosingPlaces.Remove(ingredientDP);
        }

        return FunctionResponse.OkTask();
    }
    
   
    private IngredientDosingPlaceValue SetDosingPlaceValues(NorrorelObservableCollection<DosingPlaceValue> dosingPlaceValues, int ingredientId)
    {
        var ingredientDP = Entity.DosingPlaces.FirstOrDefault(x => x.IngredientId == ingredientId);
        if (ingredientDP == null)
        {
            // A new entry takes the deserialized collection itself, while an existing entry keeps
            // its own collection and has its contents replaced.
            ingredientDP = new IngredientDosingPlaceValue { IngredientId = ingredientId, DosingPlaceValues = dosingPlaceValues };
            Entity.DosingPlaces.Add(ingredientDP);
        }
        else
        {
            ingredientDP.DosingPlaceValues.ReplaceAll(dosingPlaceValues);
        }

        return ingredientDP;
    }

    private void RemoveEmptyDosingPlaces(IngredientDosingPlaceValue ingredientDosingPlaceValue)
    {
        var rowsToRemove = ingredientDosingPlaceValue.DosingPlaceValues
            .Where(x => x.VisualPercentage == 0d || x.VisualPercentage == null)
            .ToList();

        ingredientDosingPlaceValue.DosingPlaceValues.RemoveRange(rowsToRemove);
    }
}
