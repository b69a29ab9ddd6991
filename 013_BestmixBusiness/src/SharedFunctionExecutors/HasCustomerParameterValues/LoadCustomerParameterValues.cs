/*
 * Fills the entity's parameter values with defaults taken from its customer. The customer is
 * fetched through the GetCustomer API. Parameter ids are gathered from the customer level and from
 * every location and animal group, then deduplicated and cached as list parameters. For each id,
 * the first usable value is taken in the order animal group, location, customer. Only entity
 * parameters that receive a default are overwritten, and visual values are then recalculated for
 * all of them.
 */
using System.Linq;
using Bestmix.Business.SharedFunctionExecutors;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.HasCustomerParameterValues;

[ExecutesSharedFunction("LoadCustomerParameterValues")]
public class LoadCustomerParameterValues : BestmixSharedFunctionExecutor<IHasCustomerParameterValues>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var customerResponse = await BusinessServices.ExecuteFunction(ApiFunction.GetCustomer, new Customer(), new FunctionArgument().WithInt(Entity.CustomerId));
        // The deserialized customer is used without a null check, so Entity.CustomerId has to
        // resolve to an existing customer.
        var customer = customerResponse.Result.Json.FromJson<Customer>();
        var allParameterIds = new List<int>();
        allParameterIds.AddRange(customer.ParameterValues.Select(x => x.ParameterId));
        if (customer.LocationsParameterValues.Any())
        {
            // Ids come from all locations and animal groups, not just the entity's own, so the
            // cache call covers every parameter the customer defines.
            customer.LocationsParameterValues.ForEach(location => allParameterIds.AddRange(location.ParameterValues.Select(x => x.ParameterId)));
        }
        if (customer.AnimalGroupsParameterValues.Any())
        {
            customer.AnimalGroupsParameterValues.ForEach(location => allParameterIds.AddRange(location.ParameterValues.Select(x => x.ParameterId)));
        }
        // Deduplication means each parameter is resolved once, so defaultParameterValues holds at
        // most one entry per id.
        allParameterIds = allParameterIds.Distinct().ToList();
        await BusinessServices.ListObjectCache.CacheListObjects<ListParameter>(allParameterIds);
        var animalGroupParameterValues = GetAnimalGroupParameterValues(Entity, customer);
        var locationParameterValues = GetLocationParameterValues(Entity, customer);
        var customerParameterValues = GetCustomerParameterValues(customer);
        // Ids with no usable value at any level resolve to null and are filtered out.
        var defaultParameterValues = allParameterIds.Select(x => FindParameterInCustomer(x, animalGroupParameterValues, locationParameterValues, customerParameterValues)).Where(x => x is not null).ToList();
        foreach (var parameterValue in Entity.ParameterValues)
        {
            // Entity parameters without a default keep their current Value.
            var defaultParameterValue = defaultParameterValues.FirstOrDefault(x => x.ParameterId == parameterValue.ParameterId);
            if (defaultParameterValue is not null)
            {
                parameterValue.Value = defaultParameterValue.Value;
            }
        }
        var parameterValueHelper = await ParameterValueHelperFactory.Create(BusinessServices);
        // Visual values are recalculated for every entity parameter, including those that were not
        // overwritten.
        Entity.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetVisualValues);
        return FunctionResponse.Ok();
    }

    private Dictionary<int,ParameterValue> GetAnimalGroupParameterValues(IHasCustomerParameterValues hasCustomerParameterValues, Customer customer)
    {
        // Matches the animal group by the entity's AnimalGroupCode. An empty dictionary is
        // returned when nothing matches, and ToDictionary throws if one group lists the same
        // ParameterId twice.
        return customer.AnimalGroupsParameterValues?.FirstOrDefault(x => x.Code == hasCustomerParameterValues.AnimalGroupCode)?.ParameterValues?.ToDictionary(x => x.ParameterId) ?? new Dictionary<int, ParameterValue>();
    }
    private Dictionary<int, ParameterValue> GetLocationParameterValues(IHasCustomerParameterValues hasCustomerParameterValues, Customer customer)
    {
        // Finds the location by the entity's LocationCode. A missing location or list gives an
        // empty dictionary.
        return customer.LocationsParameterValues?.GetByDomainKey(hasCustomerParameterValues.LocationCode)?.ParameterValues?.ToDictionary(x => x.ParameterId) ?? new Dictionary<int, ParameterValue>();
    }
    private Dictionary<int, ParameterValue> GetCustomerParameterValues(Customer customer)
    {
        return customer?.ParameterValues?.ToDictionary(x => x.ParameterId) ?? new Dictionary<int, ParameterValue>();
    }
    /// <summary>
    /// A value counts only if HasValue is true and PersistedValue is not blank. For example, if the
    /// animal group has parameter 7 with a blank PersistedValue but the location has "5", the
    /// location's value is returned.
    /// </summary>
    private ParameterValue FindParameterInCustomer(int parameterId, Dictionary<int, ParameterValue> animalGroupParameterValues, Dictionary<int, ParameterValue> locationParameterValues, Dictionary<int, ParameterValue> customerParameterValues)
    {
        if (animalGroupParameterValues.ContainsKey(parameterId)
            && animalGroupParameterValues[parameterId].HasValue
            && !string.IsNullOrWhiteSpace(animalGroupParameterValues[parameterId].PersistedValue))
        {
            return animalGroupParameterValues[parameterId];
        }
        if (locationParameterValues.ContainsKey(parameterId)
            && locationParameterValues[parameterId].HasValue
            && !string.IsNullOrWhiteSpace(locationParameterValues[parameterId].PersistedValue))
        {
            return locationParameterValues[parameterId];
        }
        if (customerParameterValues.ContainsKey(parameterId)
            && customerParameterValues[parameterId].HasValue
            && !string.IsNullOrWhiteSpace(customerParameterValues[parameterId].PersistedValue))
        {
            return customerParameterValues[parameterId];
        }
        return null;
    }
}
