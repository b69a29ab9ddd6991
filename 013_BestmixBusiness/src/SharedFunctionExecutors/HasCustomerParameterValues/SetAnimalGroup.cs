using Bestmix.Business.SharedFunctionExecutors;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.SharedFunctionExecutors.HasCustomerParameterValues;

/// <summary>
/// Sets the entity's animal group code, as SetLocation sets the location. A non-empty code must be the code of one of
/// the customer's animal groups (their domain key also holds the model animal group, so they are matched by code).
/// </summary>
[ExecutesSharedFunction("SetAnimalGroup")]
public class SetAnimalGroup : BestmixSharedFunctionExecutor<IHasCustomerParameterValues>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var animalGroupCode = args.String;
        // A null or empty code skips validation and clears the animal group.
        if (!string.IsNullOrEmpty(animalGroupCode))
        {
            var customerResponse = await BusinessServices.ExecuteFunction(ApiFunction.GetCustomer, new Customer(), new FunctionArgument().WithInt(Entity.CustomerId));
            var customer = customerResponse.Result.Json.FromJson<Customer>();
            RequireCondition(customer != null, "Customer must exist");
            RequireCondition(customer.AnimalGroups?.Any(x => x.Code == animalGroupCode) == true, "The animal group code does not exist in the customer of this recipe !");
        }
        Entity.AnimalGroupCode = animalGroupCode;
        return FunctionResponse.Ok();
    }
}
