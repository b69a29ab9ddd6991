/*
 * Adds a nullable read-only customer object to the customer id contract.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasCustomer: IHasCustomerId
{    
    ListCustomer? Customer { get; }
}
