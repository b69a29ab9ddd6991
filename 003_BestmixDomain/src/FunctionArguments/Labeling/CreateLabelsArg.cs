/*
 * Gathers the inputs for label creation: the product master label info, the products already held
 * in memory, the recipe id, and an optional dimension id.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ProductMasters;
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Labeling;

public class CreateLabelsArg : CustomFunctionArgument
{
    public CreateLabelsArg(List<LabelProductMasterInfo> labelProductMasterInfos, 
        List<Product> inMemoryProducts, int recipeId, int? dimensionId)
    {
        LabelProductMasterInfos = labelProductMasterInfos;
        // Kept by reference, not copied, so label creation works on the same product objects the
        // caller holds.
        InMemoryProducts = inMemoryProducts;
        RecipeId = recipeId;
        DimensionId = dimensionId;
    }

    public List<LabelProductMasterInfo> LabelProductMasterInfos { get; set; }
    public List<Product> InMemoryProducts { get; set; }
    public int RecipeId { get; set; }
    public int? DimensionId { get; set; }
}
