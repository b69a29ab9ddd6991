/*
 * Bundles the criteria for querying product communications: a route, a status name, product ids,
 * boolean restrictions and a filter group. The class only stores them and applies none of them
 * itself.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;

namespace Bestmix.Domain.FunctionArguments.ProductCommunications;

public class ProductCommunicationsFilter
{
    public int? CommunicationRouteId { get; set; }
    
    public string ProductCommunicationStatusName { get; set; }
    
    public bool OnlyActiveProducts { get; set; }
    
    public bool OnlyUserProducts { get; set; }
    
    public IEnumerable<int> ProductIds { get; set; }

    public bool UseApprovalRoles { get; set; }

    public IFilterGroup FilterGroup { get; set; }
}
