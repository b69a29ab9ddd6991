/*
 * Custom function argument that carries a settable list of material typed ids; the constructor
 * stores the caller's list reference.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductMasters;

public class ProductMasterAddExtraIngredientValuesArg : CustomFunctionArgument
{
    public ProductMasterAddExtraIngredientValuesArg(List<NorrorelTypedId> materialTypedIds)
    {
        MaterialTypedIds = materialTypedIds;
    }

    public List<NorrorelTypedId> MaterialTypedIds { get; set; }
}
