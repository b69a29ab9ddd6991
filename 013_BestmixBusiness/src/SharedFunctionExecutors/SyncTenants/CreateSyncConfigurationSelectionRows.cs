/*
 * Builds the field-selection rows for a sync configuration. It fetches the table contracts and
 * keeps only those with no schema. It then asks for the required columns of those tables, with
 * "bestmix" as the dependency, and removes them from the contracts. Tables left with only key
 * columns are dropped. The remaining contracts are merged with the existing exclusions by
 * SyncConfigurationExclusionsMapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.SyncTenants;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.SyncTenants;
using Bestmix.Domain.Dtos.SyncTenants;
using Bestmix.Domain.FunctionArguments.SyncTenants;

namespace Bestmix.Business.SharedFunctionExecutors.SyncTenants;

[ExecutesSharedFunction(nameof(CreateSyncConfigurationSelectionRows))]
public class CreateSyncConfigurationSelectionRows : BestmixSharedFunctionExecutor<SyncConfiguration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var exclusions = Entity.Exclusions;

        var contractsArg = await ExecuteFunction(ApiFunction.GetTablesContracts);
        var tablesContracts = contractsArg.Result.StringList
            .Select(json => JsonSerializer.Deserialize<SyncConfigurationTableContractDto>(json))
            .Where(dto => dto is { Schema: null })
            .ToList();

        var tables = tablesContracts
            .Select(x => x.Table)
            .ToList();

        List<string> dependencies = ["bestmix"];
        var requiredColumnsArg = new GetRequiredColumnsArg(tables, dependencies);

        var requiredColumnsArgResult = await ExecuteFunction(ApiFunction.GetRequiredColumns, Entity, requiredColumnsArg);
        var requiredColumns = requiredColumnsArgResult.Result.Json.FromJson<List<SyncConfigurationRequiredColumnsDto>>();

        // Column names are grouped into a set per table, so each membership check below is a hash
        // lookup.
        var requiredColumnsByTable = requiredColumns
            .GroupBy(x => x.TableName)
            .ToDictionary(x => x.Key, x => x.Select(y => y.ColumnName).ToHashSet());

        RemoveRequiredColumns(tablesContracts, requiredColumnsByTable);
        RemoveTablesForDomainKeyMapping(tablesContracts);

        var selectionRows = SyncConfigurationExclusionsMapper.CreateSelectionRowsFromExclusions(exclusions, tablesContracts);

        return FunctionResponse.Ok(selectionRows);
    }

    private static void RemoveRequiredColumns(
        List<SyncConfigurationTableContractDto> tablesContracts,
        Dictionary<string, HashSet<string>> requiredColumnsByTable)
    {
        foreach (var tableContract in tablesContracts)
        {
            // The dictionary indexer throws KeyNotFoundException for any kept table that has no
            // required-columns entry.
            var requiredColumnsForTable = requiredColumnsByTable[tableContract.Table];
            tableContract.Columns.RemoveAll(x => requiredColumnsForTable.Contains(x.Name));
        }
    }

    private static void RemoveTablesForDomainKeyMapping(List<SyncConfigurationTableContractDto> tablesContracts)
    {
        // A table is removed when none of its columns lacks both a domain key and a primary key.
        // This covers a table with only id columns left, and also a table with no columns at all.
        tablesContracts.RemoveAll(x =>
            !x.Columns.Any(y => !y.DomainKey.HasValue && !y.PrimaryKey.HasValue));
    }
}
