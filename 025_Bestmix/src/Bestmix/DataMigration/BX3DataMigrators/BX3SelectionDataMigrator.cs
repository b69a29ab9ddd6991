/*
 * Migrates BX3 families as Bestmix selections. It queries families, their members and their
 * descriptions, groups members by Id and descriptions by IdOfParent, attaches both to each
 * selection by its Id, and then imports the result.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3SelectionDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<Selection, BX3Family>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<Selection> options)
    {
        var getSelectionsTask = ExportFromSQL<BX3Family>(BX3SQL.BX3Family);
        var getSelectionValuesTask = ExportFromSQL<BX3FamilyMember>(BX3SQL.BX3FamilyMember);
        var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3FamilyDescription);

        await Task.WhenAll(getSelectionsTask, getDescriptionsTask);

        var selections = await getSelectionsTask;
        var selectionValuesById = (await getSelectionValuesTask).ToLookup(x => x.Id);
        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

        foreach (var selection in selections)
        {
            selection.Descriptions = descriptionsById.GetValueOrEmpty(selection.Id).ToList();
            // Members grouped under a family's Id become that selection's values, and ToList gives
            // each selection its own list.
            selection.SelectionValues = selectionValuesById.GetValueOrEmpty(selection.Id).ToList();
        }

        await ImportInBestmix(selections, options);
    }
}
