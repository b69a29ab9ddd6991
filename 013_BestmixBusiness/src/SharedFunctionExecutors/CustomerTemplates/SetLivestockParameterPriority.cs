/*
 * Sets the priority of one livestock parameter selection on the customer template: the selection
 * is found by the argument's domain key and its Priority takes the argument's integer, leaving
 * other selections unchanged.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.SharedFunctionExecutors.CustomerTemplates
{
    [ExecutesSharedFunction("SetLivestockParameterPriority", false)]
    public class SetLivestockParameterPriority : BestmixSharedFunctionExecutor<CustomerTemplate>
    {
        public override Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var lpCode = args.DomainKey;
            var value = Entity.LivestockParameterValues.ParameterSelection.GetByDomainKey(lpCode);
            value.Priority = args.Int;

            return FunctionResponse.OkTask();
        }
    }
}
