/*
 * Contract for a domain object with a customer and parameter values that also carries animal
 * group, location and model animal group names as strings.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasCustomerParameterValues : IDomainObject, IHasCustomer, IHasParameterValues
{
    string AnimalGroupCode { get; set; }

    string LocationCode {
        get;
        set;
    }

    string ModelAnimalGroupName {
        get;
        set;
    }
}
