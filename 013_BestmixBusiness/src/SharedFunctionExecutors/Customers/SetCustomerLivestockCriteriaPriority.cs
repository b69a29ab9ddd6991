/*
 * Sets the priority from the JSON argument on every customer livestock criteria parameter value
 * that matches the argument's parameter id. When none match, nothing changes.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Customers;

namespace Bestmix.Business.SharedFunctionExecutors.Customers;

[ExecutesSharedFunction(nameof(SetCustomerLivestockCriteriaPriority), false)]
public class SetCustomerLivestockCriteriaPriority : BestmixSharedFunctionExecutor<Customer>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        LivestockCriteriaPriorityArg arg = args.Json.FromJson<LivestockCriteriaPriorityArg>();

        // ToList copies the matches so that List.ForEach can assign each one.
        Entity.LivestockData.CriteriaParameterValues.Where(v => v.ParameterId == arg.ParameterId).ToList().ForEach(p => p.Priority = arg.PriorityValue);

        return FunctionResponse.OkTask();
    }
}
