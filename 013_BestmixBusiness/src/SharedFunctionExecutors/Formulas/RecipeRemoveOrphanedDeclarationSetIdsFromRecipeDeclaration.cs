/*
 * Removes from the recipe's declaration settings every entry whose declaration set id is missing
 * from the supplied id list.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunctionAttribute("RecipeRemoveOrphanedDeclarationSetIdsFromRecipeDeclaration", false)]
public class RecipeRemoveOrphanedDeclarationSetIdsFromRecipeDeclaration : BestmixSharedFunctionExecutor<Recipe>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        List<int> allAvailableDeclarationSetIdsFromLabelSettings = args.IntListNonNullable;

        // For example, settings with ids 3, 5 and 7 and a list of [3, 7] give orphan id 5. An
        // empty list makes every id an orphan.
        List<int> orphanDeclarationSetIds = Entity.RecipeDeclarationSettings
            .Select(x => x.DeclarationSetId)
            .Where(id => !allAvailableDeclarationSetIdsFromLabelSettings.Contains(id)).ToList();
        
        // Collected into a list first, so the removal does not change the collection while it is
        // being filtered.
        var recipeDeclarationValuesToRemove = Entity.RecipeDeclarationSettings.Where(x => orphanDeclarationSetIds.Contains(x.DeclarationSetId)).ToList();

        Entity.RecipeDeclarationSettings.RemoveRange(recipeDeclarationValuesToRemove);
        
        return await FunctionResponse.OkTask();
    }
}
