namespace Bestmix.Domain.DomainObjectInterfaces;

/// <summary>
/// Reports whether a customer is set.
/// </summary>
public interface IHasCustomerCheck
{
    /// <summary>
    /// Interface must be implemented for ALL DATA and SELECTION Domain Objects!!!
    /// </summary>
    bool HasCustomer { get; }

}
