/*
 * Migrates BX3 ingredient production properties: one query over the selected folders reads them
 * and the result goes straight to ImportInBestmix.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.DataMigration.BX3DataMigrators;


public class BX3IngredientProductionPropertyDataMigrator(IDataMigrationSettings importSettings)
    : DataMigratorBase<IngredientProductionProperty, BX3IngredientProductionProperty>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<IngredientProductionProperty> options)
    {
        var folderCodes = await SelectedCodes<ListFolder>(options.SelectedFolders);

        // Only the folder codes filter this query, and no child rows are attached before the
        // import.
        var ingredientProductionProperties = await ExportFromSQL<BX3IngredientProductionProperty>(
            BX3SQL.BX3IngredientProductionProperties,
            x => { x.Parameters.AddWithValue("@FolderCodes", folderCodes); });

        await ImportInBestmix(ingredientProductionProperties, options);
    }
}
