/*
 * Initializes a contract's analysis by passing the services and the contract entity to
 * ContractAnalysisHelper.InitializeContractAnalysis, then reports success once that call
 * completes.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Contracts;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Exceptions;

namespace Bestmix.Business.SharedFunctionExecutors.Contracts;

[ExecutesSharedFunction(nameof(ContractInitializeAnalysis), false)]
public sealed class ContractInitializeAnalysis : BestmixSharedFunctionExecutor<Contract>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        await ContractAnalysisHelper.InitializeContractAnalysis(BusinessServices, Entity);
        return FunctionResponse.Ok();
    }
}
