/*
 * Loads nutrient selection tables from the BX3 SQL source with their descriptions and animal-type
 * rows, attaches the child rows to each table, and passes the assembled tables to ImportInBestmix.
 * The three queries are started together and awaited with Task.WhenAll, so they run concurrently,
 * and assignment starts only after all of them finish.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;
using Bestmix.Domain.DataMigration.BX3;

using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3NutrientSelectionTableDataMigrator : DataMigratorBase<NutrientSelectionTable, BX3NutrientSelectionTable>
{
    public BX3NutrientSelectionTableDataMigrator(IDataMigrationSettings importSettings) : base(importSettings) { }

    public override async Task DoDataMigration(IDataMigrationOptions<NutrientSelectionTable> options)
    {
        Task<List<BX3NutrientSelectionTable>> getNutrientSelectionTablesTask = ExportFromSQL<BX3NutrientSelectionTable>(BX3SQL.BX3NutrientSelectionTable);
        Task<List<BX3Description>> getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3NutrientSelectionTableDescription);
        Task<List<BX3NutrientSelectionTableAnimalType>> getNutrientSelectionsTask = ExportFromSQL<BX3NutrientSelectionTableAnimalType>(BX3SQL.BX3NutrientSelectionTableAnimalType);

        await Task.WhenAll(getNutrientSelectionTablesTask,
                           getDescriptionsTask,
                           getNutrientSelectionsTask);

        var nutrientSelectionTables = await getNutrientSelectionTablesTask;

        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
        // Animal-type rows are matched by their own Id against the table's Id, not by a parent
        // field. A table with no matching rows gets an empty list, because a lookup returns an
        // empty sequence for a missing key.
        var nutrientSelectionsById = (await getNutrientSelectionsTask).ToLookup(x => x.Id);

        foreach (var nutrientSelectionTable in nutrientSelectionTables)
        {
            nutrientSelectionTable.Descriptions = descriptionsById[nutrientSelectionTable.Id].ToList();
            nutrientSelectionTable.NutrientSelections = nutrientSelectionsById[nutrientSelectionTable.Id].ToList();
        }

        await ImportInBestmix(nutrientSelectionTables, options);
    }
}
