/*
 * Carries the product communications to send, together with their already initialized products and
 * an optional export time.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.ProductCommunications;

public class SendProductsArg : CustomFunctionArgument
{
    public SendProductsArg()
    {
    }
    
    /// <summary>
    /// The export time defaults to null when it is omitted, and both lists are stored as given,
    /// with no null checks.
    /// </summary>
    public SendProductsArg(List<ProductCommunication> productCommunications, List<Product> initializedProducts, DateTime? exportDateTime = null)
    {
        ProductCommunications = productCommunications;
        InitializedProducts = initializedProducts;
        ExportDateTime = exportDateTime;
    }
    
    public List<ProductCommunication> ProductCommunications { get; set; }
    
    public List<Product> InitializedProducts { get; set; }
    
    public DateTime? ExportDateTime { get; set; }
}
