/*
 * Lists the ingredients whose GHS CAS values are requested.
 */
#nullable disable
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class GetIngredientGhsCasValuesArg : CustomFunctionArgument
{

    public GetIngredientGhsCasValuesArg()
    {
    }

    public GetIngredientGhsCasValuesArg(IEnumerable<int> ingredientIds)
    {
        // ToArray snapshots the sequence once, so later changes to the source do not show here. A
        // null argument throws.
        IngredientIds = ingredientIds.ToArray();
    }
    
    public int[] IngredientIds { get; set; }
}
