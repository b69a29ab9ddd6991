/*
 * Rebuilds the recipe's list-ingredients settings from a JSON list of tree-view rows. Rows are
 * grouped by label definition, declaration set and alternative set ids. In each group that has
 * child rows, its first non-child row becomes a dictionary key and its child rows, one per layout
 * component, become the value. Declaration ingredients and categories for every child's
 * declaration set are fetched in one call. The helper then turns each parent entry into one
 * setting value, and the new blob replaces Entity.ListIngredientsSettings.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunctionAttribute("RecipeInitializeListOfIngrendients", false)]
public class RecipeInitializeListOfIngredients : BestmixSharedFunctionExecutor<RecipeBase>
{
    /// <summary>
    /// Created fresh on each execution, bound to BusinessServices and the current Entity.
    /// </summary>
    private ListIngredientSettingHelper ListIngredientSettingHelper { get; set; }

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Rows fall into the same group only when all three ids match, and rows whose ids are null
        // group together.
        IEnumerable<IGrouping<(int? LabelDefinitionId, int? DeclarationSetId, int? AlternativeSetId), ListIngredientsSettingsLabelDefinitionTreeViewRow>> listIngredientsGroupedByLabelDefinition =
            args.Json.FromJson<List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>()
                .GroupBy(tvr => (tvr.LabelDefinitionId, tvr.DeclarationSetId, tvr.AlternativeSetId));

        ListIngredientSettingHelper = new ListIngredientSettingHelper(BusinessServices, Entity);

        Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow, List<ListIngredientsSettingsLabelDefinitionTreeViewRow>> parentChildrenCollectionDictionary = new();

        foreach (IGrouping<(int? LabelDefinitionId, int? DeclarationSetId, int? AlternativeSetId), ListIngredientsSettingsLabelDefinitionTreeViewRow> variousLabelDefinitionsPerDeclarationSetId in listIngredientsGroupedByLabelDefinition)
        {
            // Only child rows are collected, so a group made only of parent rows adds nothing to
            // the dictionary.
            List<ListIngredientsSettingsLabelDefinitionTreeViewRow> listIngredientsOfSameLabelDefinition = variousLabelDefinitionsPerDeclarationSetId.Where(g => g.IsChildNode).ToList();
            if (listIngredientsOfSameLabelDefinition.Count() != 0)
            {
                IEnumerable<IGrouping<int?, ListIngredientsSettingsLabelDefinitionTreeViewRow>> listIngredientsGroupedByLayoutComponentId = listIngredientsOfSameLabelDefinition.GroupBy(cr => cr.LayoutComponentId);

                // Duplicate layout components are only traced here, not rejected; the DistinctBy
                // below keeps the first row for each LayoutComponentId.
                if (listIngredientsGroupedByLayoutComponentId.Any(cg => cg.Count() > 1))
                {
                    IEnumerable<IGrouping<int?, ListIngredientsSettingsLabelDefinitionTreeViewRow>> duplicateLayoutComponents =
                        listIngredientsGroupedByLayoutComponentId.Where(cg => cg.Count() > 1);

                    NorrorelTracker.TrackTrace(NorrorelTrackCategory.Data,
                        $"Duplicate LayoutComponents (Id(s): {string.Join(',', duplicateLayoutComponents.Select(cg => cg.Key))} " +
                        $"about to be added for ListIngredientsSettingsLabelDefinitionTreeViewRow in Recipe: {Entity.Id} for Key: {variousLabelDefinitionsPerDeclarationSetId.Key.ToString()}");
                }

                // The key is the group's first non-child row, so every group with children is
                // expected to carry one parent row, since Dictionary.Add throws on a null key.
                parentChildrenCollectionDictionary.Add(variousLabelDefinitionsPerDeclarationSetId.FirstOrDefault(g => !g.IsChildNode), listIngredientsOfSameLabelDefinition.DistinctBy(x => x.LayoutComponentId).ToList());
            }
        }

        ListIngredientsSettings listIngredientValuesBlob = new();

        // .Value throws if a child row has no DeclarationSetId, and an id repeats once per child
        // row that carries it.
        List<int> allDeclarationSetIds = parentChildrenCollectionDictionary.SelectMany(x => x.Value).Select(x => x.DeclarationSetId.Value).ToList();

        // One call covers all declaration sets, with an empty Recipe as the entity, and the
        // results come back keyed by declaration set id for the loop below.
        RecipeGetDeclarationIngredientAndCategoriesResult recipeGetDeclarationIngredientAndCategoriesResult =
            (await BusinessServices.ExecuteFunction(ApiFunction.RecipeGetDeclarationIngredientAndCategories, new Recipe(),new RecipeGetDeclarationIngredientAndCategoriesArg(allDeclarationSetIds))).Result.Json.FromJson<RecipeGetDeclarationIngredientAndCategoriesResult>();
        
        Dictionary<int, List<DeclarationIngredient>> declarationIngredientsByDeclarationSetId = recipeGetDeclarationIngredientAndCategoriesResult.DeclarationIngredientsByDeclarationSetId;
        Dictionary<int, List<DeclarationCategory>> declarationCategoriesByDeclarationSetId = recipeGetDeclarationIngredientAndCategoriesResult.DeclarationCategoriesByDeclarationSetId;
        
        
        foreach (var declarationSetIdListGroup in parentChildrenCollectionDictionary)
        {
            ListIngredientsSettingValue listIngredientsSettingValue = await ListIngredientSettingHelper.AddNewListIngredientBlobValue(declarationSetIdListGroup, declarationIngredientsByDeclarationSetId, declarationCategoriesByDeclarationSetId);
            listIngredientValuesBlob.Add(listIngredientsSettingValue);
        }

        // Assigns a new blob, so any earlier list-ingredients settings on the recipe are replaced
        // rather than merged.
        Entity.ListIngredientsSettings = listIngredientValuesBlob;
        return FunctionResponse.Ok();
    }
}
