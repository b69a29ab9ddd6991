/*
 * Fetches the sync filter rules as JSON strings and deserializes each one into a
 * SyncConfigurationFilterRuleDto. The resulting list is returned in the function response.
 */
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.SyncTenants;
using Bestmix.Domain.Dtos.SyncTenants;

namespace Bestmix.Business.SharedFunctionExecutors.SyncTenants;

[ExecutesSharedFunction(nameof(GetSyncConfigurationFilterRules))]
public class GetSyncConfigurationFilterRules : BestmixSharedFunctionExecutor<SyncConfiguration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var filterRulesArg = await ExecuteFunction(ApiFunction.GetFilterRules);
        var filterRules = filterRulesArg.Result.StringList
            .Select(json => JsonSerializer.Deserialize<SyncConfigurationFilterRuleDto>(json))
            .Where(dto => dto is not null)
            .ToList();

        return FunctionResponse.Ok(filterRules);
    }
}
