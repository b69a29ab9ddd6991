/*
 * Custom function argument wrapping one get-only list of product ids that is supplied at
 * construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Products;

public class GetProductIdsLinkedToMasterResult : CustomFunctionArgument
{
    public GetProductIdsLinkedToMasterResult(List<int> productIds)
    {
        ProductIds = productIds;
    }

    public List<int> ProductIds { get; }
}
