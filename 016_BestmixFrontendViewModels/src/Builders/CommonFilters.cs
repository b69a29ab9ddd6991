using System.Collections.Generic;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Builders;

public static class CommonFilters
{
    /// <summary>
    /// Used for entities with the IHasCustomer interface, in order to filter on the base entity and the entity for a specific customer.
    /// </summary>
    /// <param name="includeBaseCustomer">defines if the base entity should be included in the filter</param>
    public static NorrorelFilter<T> CreateBaseAndSpecificCustomerFilter<T>(this IHasCustomer entity, bool includeBaseCustomer = true)
    where T : IHasCustomer
        {
        if (entity == null)
        {
            return new NorrorelFilter<T>();
        }

        List<int> customers = new List<int>();

        if (includeBaseCustomer)
        {
            // -1 marks the shared base records that every customer sees.
            customers.Add(-1);
        }

        // A base entity (-1) adds no customer of its own. With includeBaseCustomer false, the
        // array is then empty.
        if (entity.CustomerId != -1)
        {
            customers.Add(entity.CustomerId);
        }

        // Example: CustomerId 42 gives { -1, 42 }, or { 42 } without the base records.
        return new NorrorelFilter<T>(a => a.CustomerId, customers.ToArray());
    }

    public static NorrorelFilter<T> CreateCustomerFilter<T>(this IHasCustomer entity, bool includeBaseCustomer = true)
        where T : IHasCustomer
    {
        // Unlike the method above, a base entity here yields an empty filter instead of a
        // base-only filter.
        if (entity == null ||
            entity.CustomerId == -1)
        {
            return new NorrorelFilter<T>();
        }

        return entity.CreateBaseAndSpecificCustomerFilter<T>(includeBaseCustomer);
    }
}
