/*
 * Converts between a table-level exclusion list and a flat list of selection rows, in both
 * directions. CreateSelectionRowsFromExclusions expands each table contract into one table row
 * followed by one row per column. A column row is unsynced when its table or that column is
 * excluded. CreateExclusionsFromSelectionRows reverses this. It keeps only the unsynced rows and
 * collapses a table whose own row is unsynced into a single whole-table exclusion.
 */
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Blobs.SyncTenants;
using Bestmix.Domain.Dtos.SyncTenants;

namespace Bestmix.Business.Helpers.SyncTenants;

public static class SyncConfigurationExclusionsMapper
{
    public static List<SyncConfigurationFieldSelectionRow> CreateSelectionRowsFromExclusions(
        ExclusionCollection exclusions, List<SyncConfigurationTableContractDto> tablesContracts)
    {
        var flatRows = new List<SyncConfigurationFieldSelectionRow>();

        // ToDictionary throws if two exclusions name the same table; a null collection falls back
        // to an empty map, so every table is then synced.
        var ex = exclusions?.ToDictionary(x => x.Table);
        ex ??= new Dictionary<string, Exclusion>();
        
        foreach(var t in tablesContracts)
        {
            var isTableExcluded = false;
            HashSet<string> columnsExcluded = null;
            
            // A table with no exclusion entry keeps isTableExcluded false and columnsExcluded
            // null, so the table and all its columns come out synced.
            if (ex.TryGetValue(t.Table, out var tableEx))
            {
                isTableExcluded = tableEx.IsExcluded.GetValueOrDefault();
               
                columnsExcluded = tableEx.ExcludeColumns?.ToHashSet();
            }
            
            flatRows.Add(new SyncConfigurationFieldSelectionRow()
            {
                Table = t.Table,
                IsSync = !(isTableExcluded)
            });

            foreach (var c in t.Columns)
            {
                // Example: table excluded but column not listed gives IsSync false; table synced
                // and column listed also gives false.
                var isColumnExcluded = columnsExcluded?.Contains(c.Name) ?? false;
                
                flatRows.Add(new SyncConfigurationFieldSelectionRow()
                {
                    Table = t.Table,
                    Column = c.Name,
                    IsSync = !(isTableExcluded || isColumnExcluded),
                    LinkedColumn = c.LinkedColumn
                });
            }
        }

        return flatRows;
    }

    public static List<Exclusion> CreateExclusionsFromSelectionRows(
        List<SyncConfigurationFieldSelectionRow> syncConfigurationRows)
    {
        var exclusions = new List<Exclusion>();

        // ToHashSet collapses duplicate unsynced table rows into one table name.
        var excludedTables =
        syncConfigurationRows.Where(x => x.IsTableRow && x.IsSync == false)
            .Select(x => x.Table).ToHashSet();
        
        // Columns of wholly excluded tables are skipped, because the table exclusion already
        // covers them; example: A unsynced, B.x unsynced gives A IsExcluded and B ExcludeColumns
        // [x].
        var columnsExcludedByTable =
            syncConfigurationRows.Where(x=>(excludedTables.Contains(x.Table) == false) && x.IsTableRow == false && x.IsSync == false).GroupBy(x => x.Table)
                .ToDictionary(x => x.Key,
                    x => x.Select(a => a.Column).ToList());
        
        // Whole-table exclusions are added first, then column exclusions, and no table appears in
        // both groups.
        foreach (var excludedTable in excludedTables)
        {
                exclusions.Add(new Exclusion()
                {
                    Table = excludedTable,
                    IsExcluded = true
                });
        }
        
        foreach (var excludedColumnTables in columnsExcludedByTable)
        {
            exclusions.Add(new Exclusion()
            {
                Table = excludedColumnTables.Key,
                ExcludeColumns = excludedColumnTables.Value
            });
        }

        return exclusions;
    }
}
