/*
 * Holds the product communications selected for sending; the list stays null until it is set.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.ProductCommunications;

public class GetProductCommunicationsForSendingResult : CustomFunctionArgument
{
    public List<ProductCommunication> ProductCommunications { get; set; }
}
