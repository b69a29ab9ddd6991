/*
 * Carries what is needed to mark product communications as sent, in two shapes chosen by the
 * constructor. The first takes the communications, the ids to mark, all current ids and optional
 * sent-on dates keyed by id. The second takes only the ids to mark and the dispatched product ids,
 * and it sets ClearSendProductData. Properties that the chosen constructor does not fill stay null
 * or false.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.ProductCommunications;

public class SetProductCommunicationsAsSentArg : CustomFunctionArgument
{
    public SetProductCommunicationsAsSentArg()
    {
    }
    
    /// <summary>
    /// The optional sentOnByProductId is stored in SentOnProductId and may stay null.
    /// </summary>
    public SetProductCommunicationsAsSentArg(List<ProductCommunication> productCommunications, HashSet<int> productCommunicationIdsToBeMarkedAsSent,
        HashSet<int> allCurrentProductCommunicationIds, Dictionary<int, DateTime>? sentOnByProductId = null)
    {
        ProductCommunications = productCommunications;
        ProductCommunicationIdsToBeMarkedAsSent = productCommunicationIdsToBeMarkedAsSent;
        AllCurrentProductCommunicationIds = allCurrentProductCommunicationIds;
        SentOnProductId = sentOnByProductId;
    }
    
    /// <summary>
    /// The id list becomes a HashSet, so duplicates collapse: ids 4, 4 and 7 become the set {4, 7}.
    /// </summary>
    public SetProductCommunicationsAsSentArg(List<int> productCommunicationIdsToBeMarkedAsSent, List<int> dispatchedProductIds)
    {
        ProductCommunicationIdsToBeMarkedAsSent = productCommunicationIdsToBeMarkedAsSent.ToHashSet();
        DispatchedProductIds = dispatchedProductIds;
        ClearSendProductData = true;
    }
    
    public List<ProductCommunication> ProductCommunications { get; set; }
    
    public HashSet<int> ProductCommunicationIdsToBeMarkedAsSent { get; set; }
    
    public HashSet<int> AllCurrentProductCommunicationIds { get; set; }

    public List<int> DispatchedProductIds { get; set; }

    public Dictionary<int, DateTime>? SentOnProductId { get; set; }
    
    public bool ClearSendProductData { get; set; }
}
