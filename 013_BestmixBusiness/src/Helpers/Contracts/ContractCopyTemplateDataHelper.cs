/*
 * Copies a contract template's domain sub type into a new contract and, when allowed, its status.
 * The status goes through the SetForeignKey shared function with the "StatusId" property name.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Session;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.Helpers.Contracts;

public static class ContractCopyTemplateDataHelper
{
    public static async Task CopyTemplateDataInNewContract(ISharedBusinessServices sharedBusinessServices, Contract contract)
    {
        var template = await sharedBusinessServices.DomainObjectCache.Cache<ContractTemplate>(contract.TemplateId, true);
        contract.DomainSubTypeName = template.DomainSubTypeName;

        // The status is copied only if the template has one and the current user may read that
        // status; otherwise the contract keeps whatever status it had.
        if (template.StatusId is not null && await sharedBusinessServices.SecurityManager.HasEntityPermission(template.StatusId.Value, BestmixDomainType.Status, EntityPermission.Read))
        {
            await sharedBusinessServices.ExecuteSharedFunction(SharedFunction.SetForeignKey, contract, new FunctionArgument { String = "StatusId", Int = template.StatusId });
        }
    }
}
