/*
 * Returns GHS CAS values per ingredient as a list of id and value-list pairs. The list starts out
 * null.
 */
#nullable disable
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class GetIngredientGhsCasValuesResult : CustomFunctionArgument
{
    public List<(int ingredientId, List<Bestmix.Domain.Blobs.GhsCasValue> values)> GhsCasValuesByIngredientId { get; set; }
}
