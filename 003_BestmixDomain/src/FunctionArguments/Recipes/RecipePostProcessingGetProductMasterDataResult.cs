/*
 * Result of the product master data lookup: list rows for the product masters, the links between
 * recipes and product masters, and the active recipe ids paired with their formula master guids.
 * All three lists are get-only and set once by the constructor.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.FunctionArguments.Recipes;

public class RecipePostProcessingGetProductMasterDataResult : CustomFunctionArgument
{
    public RecipePostProcessingGetProductMasterDataResult(
        List<ListProductMaster> productMasters,
        List<RecipeProductMaster> recipeProductMasterLinks,
        List<RecipeIdWithFormulaMasterGuid> activeRecipeIdsWithFormulaMasterGuid)
    {
        ProductMasters = productMasters;
        RecipeProductMasterLinks = recipeProductMasterLinks;
        ActiveRecipeIdsWithFormulaMasterGuid = activeRecipeIdsWithFormulaMasterGuid;
    }

    public List<ListProductMaster> ProductMasters { get; }
    public List<RecipeProductMaster> RecipeProductMasterLinks { get; }
    public List<RecipeIdWithFormulaMasterGuid> ActiveRecipeIdsWithFormulaMasterGuid { get; }
}
