/*
 * Sets the entity's location code. A non-empty code is first checked against the customer's
 * locations. A null or empty code skips the customer lookup entirely and is assigned directly,
 * which clears the location.
 */
using Bestmix.Business.SharedFunctionExecutors;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.SharedFunctionExecutors.HasCustomerParameterValues;

[ExecutesSharedFunction("SetLocation")]
public class SetLocation : BestmixSharedFunctionExecutor<IHasCustomerParameterValues>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var locationCode = args.String;
        if (!string.IsNullOrEmpty(locationCode))
        {
            // The customer is loaded by the entity's CustomerId, as in
            // LoadCustomerParameterValues.
            var customerResponse = await BusinessServices.ExecuteFunction(ApiFunction.GetCustomer, new Customer(), new FunctionArgument().WithInt(Entity.CustomerId));
            var customer = customerResponse.Result.Json.FromJson<Customer>();
            RequireCondition(customer!=null, "Customer must exist");
            // A customer with no Locations list fails this condition just like an unknown code
            // does.
            RequireCondition(customer.Locations?.GetByDomainKey(locationCode) is not null, "The location code does not exist in the customer of this recipe !");
        }
        Entity.LocationCode = locationCode;
        return FunctionResponse.Ok();
    }
}
