/*
 * Rebuilds a recipe's list-of-ingredients settings from the label-definition tree view rows sent
 * in the arguments. It collects the label definition and declaration set ids from the rows and
 * loads those label definitions through the domain object cache. From each definition it derives
 * the layout components the definition uses. One RecipeGetDeclarationData call then fetches the
 * declaration data for all of these together. The results are bundled into a
 * ListOfIngredientSettingsData, which the helper uses first to extend the settings blob and then
 * to update its values.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeUpdateLabelDefinitionCompositionComponents))]
public class RecipeUpdateLabelDefinitionCompositionComponents : BestmixSharedFunctionExecutor<RecipeBase>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // When the recipe has no settings, nothing is updated, and the arguments are not even
        // parsed.
        if (Entity.ListIngredientsSettings == null || Entity.ListIngredientsSettings.Count == 0)
        {
            return FunctionResponse.Ok();
        }

        List<ListIngredientsSettingsLabelDefinitionTreeViewRow> treeViewRows = args.Json.FromJson<List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>();

        ListIngredientSettingHelper listIngredientSettingHelper = new ListIngredientSettingHelper(BusinessServices, Entity);

        // Rows without an id are skipped, and repeated ids stay in the list.
        List<int> allLabelDefinitionIds = treeViewRows.Where(x => x.LabelDefinitionId != null).Select(x => x.LabelDefinitionId.Value).ToList();
        List<int> allDeclarationSetIds = treeViewRows.Where(x => x.DeclarationSetId != null).Select(x => x.DeclarationSetId.Value).ToList();

        List<LabelDefinition> labelDefinitions = await BusinessServices.DomainObjectCache.Cache<LabelDefinition>(allLabelDefinitionIds, true);

        foreach (LabelDefinition labelDefinition in labelDefinitions)
        {
            // UsedEntities is recomputed on each loaded definition, and the next step reads it.
            labelDefinition.Layout.UsedEntities = new LabelDefinitionReferenceHelper().GetUsedEntities(labelDefinition);
        }

        // Maps each definition id to its layout component ids. For example, definition 7 that uses
        // components 3 and 5 gives {7: [3, 5]}. ToDictionary throws if the cache returns the same
        // Id twice.
        Dictionary<int, List<int>> labelDefinitionLayoutComponentsDictionary = labelDefinitions.ToDictionary(ld => ld.Id,
            ue => ue.Layout.UsedEntities
                .Where(a => a.DomainTypeName == BestmixDomainType.LayoutComponent.Name)
                .Select(c => c.Id).ToList());

        // A component used by two definitions appears twice in this flattened list.
        var allLayoutComponentIds = labelDefinitionLayoutComponentsDictionary
            .SelectMany(v => v.Value)
            .ToList();

        RecipeGetDeclarationDataResult? getDeclarationDataResult = (await ExecuteFunction(
            ApiFunction.RecipeGetDeclarationData,
            new Recipe(), new RecipeGetDeclarationDataArg(allDeclarationSetIds, allLayoutComponentIds)))
            .Result.Json.FromJson<RecipeGetDeclarationDataResult>();

        ListOfIngredientSettingsData listOfIngredientSettingsData =
            new ListOfIngredientSettingsData(getDeclarationDataResult.CompositionComponentIds, getDeclarationDataResult.CompositionComponentIdByCombinationId,
                labelDefinitionLayoutComponentsDictionary, getDeclarationDataResult.RecipeGetDeclarationIngredientAndCategoriesResult.DeclarationIngredientsByDeclarationSetId,
                getDeclarationDataResult.RecipeGetDeclarationIngredientAndCategoriesResult.DeclarationCategoriesByDeclarationSetId,
                getDeclarationDataResult.LayoutComponentsById);

        // The blob is extended before values are updated, and both calls use the same data bundle.
        await listIngredientSettingHelper.ExtendListIngredientSettingBlob(treeViewRows, listOfIngredientSettingsData);
        await listIngredientSettingHelper.UpdateListOfIngredientSettingValues(listOfIngredientSettingsData);

        return FunctionResponse.Ok();
    }
}
