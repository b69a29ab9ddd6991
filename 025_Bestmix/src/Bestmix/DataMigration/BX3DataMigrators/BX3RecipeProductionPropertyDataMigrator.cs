/*
 * Reads recipe production properties from the BX3 database with a single query and passes them
 * unchanged to the Bestmix import; there are no child rows to attach, so nothing runs in parallel.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3RecipeProductionPropertyDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<RecipeProductionProperty, BX3RecipeProductionProperty>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<RecipeProductionProperty> options)
    {
        var recipeProductionProperties = await ExportFromSQL<BX3RecipeProductionProperty>(BX3SQL.BX3RecipeProductionProperties);
        await ImportInBestmix(recipeProductionProperties, options);
    }
}
