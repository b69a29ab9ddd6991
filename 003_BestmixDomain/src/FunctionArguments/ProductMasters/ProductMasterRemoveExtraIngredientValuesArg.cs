/*
 * Custom function argument that carries a settable list of material typed ids; the constructor
 * stores the caller's list reference.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductMasters;

public class ProductMasterRemoveExtraIngredientValuesArg : CustomFunctionArgument
{
    public ProductMasterRemoveExtraIngredientValuesArg(List<NorrorelTypedId> materialTypedIds)
    {
        MaterialTypedIds = materialTypedIds;
    }

    public List<NorrorelTypedId> MaterialTypedIds { get; set; }
}
