/*
 * Carries the input for selecting product communications to send: the ids of the communications
 * wanted and the communication route ids allowed for them.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductCommunications;

public class GetProductCommunicationsForSendingArg : CustomFunctionArgument
{
    /// <summary>
    /// The parameterless constructor leaves both lists null, so callers must set them through the
    /// properties.
    /// </summary>
    public GetProductCommunicationsForSendingArg()
    {
    }
    
    public GetProductCommunicationsForSendingArg(List<int> productCommunicationIds, List<int> allowedCommunicationRouteIds)
    {
        ProductCommunicationIds = productCommunicationIds;
        AllowedCommunicationRouteIds = allowedCommunicationRouteIds;
    }
    
    public List<int> ProductCommunicationIds { get; set; }
    
    public List<int> AllowedCommunicationRouteIds { get; set; }
}
