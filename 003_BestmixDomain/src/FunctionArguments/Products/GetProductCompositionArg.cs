/*
 * Custom function argument holding a product id and a customer id; both are set by the constructor
 * and stay settable afterwards.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Products;

public class GetProductCompositionArg : CustomFunctionArgument
{
    public GetProductCompositionArg(int productId, int customerId)
    {
        ProductId = productId;
        CustomerId = customerId;
    }

    public int ProductId { get; set; }
    public int CustomerId { get; set; }
}
