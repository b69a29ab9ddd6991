/*
 * Describes the material side of a recipe composition criterion: either chosen material ids
 * (ingredients, recipes or product masters) or a subquery, together with the text shown for that
 * choice. The display text is computed once when the object is created, from the list object
 * cache, and is not refreshed later. The object can be created in three ways: the constructor for
 * at most one id, CreateSomeSelected for an id list with an operator name, and CreateSubquery for
 * a query definition. The factory methods start from the parameterless constructor and set values
 * through object initializers.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;

public class RecipeCompositionMaterialValueViewModel
{
    private readonly RecipeCompositionMaterialType _recipeCompositionMaterialType;

    public List<int>? MaterialIds { get; private set; }

    public string DisplayText { get; private set; }

    public int? QueryDefinitionId { get; private set; }

    public string SelectedOperatorName { get; private set; }

    public EntitiesSelectedQueryType EntitiesSelectedQueryType { get; private set; }

    public bool AllSelected => EntitiesSelectedQueryType == EntitiesSelectedQueryType.All;

    public bool HasMaterialsSelected => MaterialIds.IsNotNullOrEmpty();

    public RecipeCompositionMaterialValueViewModel()
    {
    }

    public RecipeCompositionMaterialValueViewModel(int? id, IListObjectCache listObjectCache, RecipeCompositionMaterialType recipeCompositionMaterialType)
    {
        _recipeCompositionMaterialType = recipeCompositionMaterialType;
        // A null id leaves MaterialIds null, which GetDisplayText turns into the generic selection
        // label; this constructor leaves EntitiesSelectedQueryType at its default.
        MaterialIds = id != null ? [id.Value] : default;
        DisplayText = GetDisplayText(listObjectCache);
    }

    private string GetDisplayText(IListObjectCache listObjectCache)
    {
        if (MaterialIds == null)
        {
            return NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(_recipeCompositionMaterialType.TranslateToken).TokenTranslatedValue;
        }

        // Single is valid here because this constructor puts exactly one id into the list.
        return GetDisplayTextForSelectedMaterial(listObjectCache, _recipeCompositionMaterialType, MaterialIds.Single());
    }

    public static RecipeCompositionMaterialValueViewModel CreateSomeSelected(List<int> materialIds, IListObjectCache listObjectCache, RecipeCompositionMaterialType materialType, string selectedOperatorName)
    {
        var viewModel = new RecipeCompositionMaterialValueViewModel
        {
            MaterialIds = materialIds,
            EntitiesSelectedQueryType = EntitiesSelectedQueryType.EntityIds,
            SelectedOperatorName = selectedOperatorName
        };

        // An empty list is still marked as an id selection but shows the generic selection label.
        if (materialIds.IsNullOrEmpty())
        {
            viewModel.DisplayText =
                NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(materialType.TranslateToken)
                    .TokenTranslatedValue;
        }
        else if (materialIds.Count == 1)
        {
            viewModel.DisplayText = GetDisplayTextForSingleFormula(listObjectCache, materialType, materialIds);
        }
        else
        {
            // For example, three ids give the "number of items selected" text with 3 as its
            // parameter.
            viewModel.DisplayText = NorrorelTranslateToken.UILabel_NumberOfItemsSelected
                .WithParams(materialIds?.Count ?? 0).TokenTranslatedValue;
        }

        return viewModel;
    }

    public override string ToString()
    {
        return DisplayText;
    }

    private static string GetDisplayTextForSingleFormula(IListObjectCache listObjectCache, RecipeCompositionMaterialType materialType, List<int> ids)
    {
        var id = ids.Single();
        return GetDisplayTextForSelectedMaterial(listObjectCache, materialType, id);
    }

    private static string GetDisplayTextForSelectedMaterial(IListObjectCache listObjectCache, RecipeCompositionMaterialType materialType, int materialId)
    {
        // Types are compared by Name; a type matching none of the three checks reaches the
        // exception at the end.
        if (materialType.Name == RecipeCompositionMaterialType.Ingredient.Name)
        {
            // Ingredients and recipes are read directly by id from the cache.
            return listObjectCache.Get<ListIngredient>(materialId).DisplayValue;
        }

        if (materialType.Name == RecipeCompositionMaterialType.Recipe.Name)
        {
            return listObjectCache.Get<ListRecipe>(materialId).DisplayValue;
        }

        if (materialType.Name == RecipeCompositionMaterialType.ProductMaster.Name)
        {
            var productMasterId = materialId;
            // Product masters are matched through the active product version; this assumes at most
            // one active version exists in the cache; with none the text is null.
            return listObjectCache.Get<ListProduct>().SingleOrDefault(p => p.ProductMasterId == productMasterId && p.ActiveVersion)?.DisplayValue;
        }

        // Any material type other than ingredient, recipe or product master throws.
        throw new System.ArgumentException();
    }

    internal static RecipeCompositionMaterialValueViewModel CreateSubquery(int? queryDefinitionId = null)
    {
        return new RecipeCompositionMaterialValueViewModel
        {
            QueryDefinitionId = queryDefinitionId,
            EntitiesSelectedQueryType = EntitiesSelectedQueryType.SubQuery,
            DisplayText = BestmixToken.Select_QueryDefinition
        };
    }

}
