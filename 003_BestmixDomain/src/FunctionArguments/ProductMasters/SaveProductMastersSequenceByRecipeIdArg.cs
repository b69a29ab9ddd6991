/*
 * Custom function argument that carries a recipe id and a list of product master sequence data
 * rows; both are set once in the constructor.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.ProductMasters;

namespace Bestmix.Domain.FunctionArguments.ProductMasters;

public class SaveProductMastersSequenceByRecipeIdArg : CustomFunctionArgument
{
    public SaveProductMastersSequenceByRecipeIdArg(int recipeId, List<ProductMasterSequenceData> data)
    {
        RecipeId = recipeId;
        Data = data;
    }

    public int RecipeId { get; }
    public List<ProductMasterSequenceData> Data { get; }
}
