/*
 * Runs a stored query definition on the backend by id and returns the ids it matched, or null when
 * the call fails.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;


namespace Bestmix.Frontend.ViewModels.Helpers;

public class QueryDefinitionSelectionHelper
{
    private INorrorelApiClient _apiClient;

    public QueryDefinitionSelectionHelper(INorrorelApiClient apiClient)
    {
        this._apiClient = apiClient;
    }

    /// <summary>
    /// The function is called on a new, empty QueryDefinition, and the id of the query to run
    /// travels as the integer argument. A null result means the call did not succeed, while an
    /// empty list means the query matched nothing.
    /// </summary>
    public async Task<IEnumerable<int>?> QueryExecutor(int queryDefinitionId)
    {
        List<int>? queryResultIds = null;
        FunctionResponse response = await this._apiClient.ExecuteFunction(ApiFunction.ExecuteSpecifiedQuery,
                    new QueryDefinition(), new FunctionArgument().WithInt(queryDefinitionId));
        if (response.Success)
        {
            ExecuteQueryResponse executeQueryResponse = response.Result.Json.FromJson<ExecuteQueryResponse>()!;
            queryResultIds = executeQueryResponse.Ids;
        }
        return queryResultIds;
    }
}
