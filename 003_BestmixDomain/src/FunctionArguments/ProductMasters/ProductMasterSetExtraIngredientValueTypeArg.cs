/*
 * Custom function argument that pairs one material typed id with a value type name; both are
 * get-only and fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductMasters;

public class ProductMasterSetExtraIngredientValueTypeArg : CustomFunctionArgument
{
    public ProductMasterSetExtraIngredientValueTypeArg(NorrorelTypedId materialTypedId, string valueTypeName)
    {
        MaterialTypedId = materialTypedId;
        ValueTypeName = valueTypeName;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public string ValueTypeName { get; }
}
