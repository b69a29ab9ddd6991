/*
 * Read-only pair of the product data entries to send and an entity creation log. The constructor
 * fixes both references, but callers can still change the list contents.
 */
using System.Collections.Generic;
using Bestmix.Domain.FunctionArguments.PostProcessing;

namespace Bestmix.Domain.Dtos.ProductCommunications
{
    public class GetProductsDataResult
    {
        public List<ProductsDataDTO> ProductsDataToSend { get; }
        public EntityCreationLog EntityCreationLog { get; }

        public GetProductsDataResult(List<ProductsDataDTO> productsDataToSend, EntityCreationLog entityCreationLog)
        {
            ProductsDataToSend = productsDataToSend;
            EntityCreationLog = entityCreationLog;
        }
    }
}
