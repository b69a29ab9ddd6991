/*
 * Loads servings and their descriptions from the BX3 database concurrently, attaches to each
 * serving the descriptions whose IdOfParent equals its Id, and imports the servings into Bestmix.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3ServingDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<Serving, BX3Serving>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<Serving> options)
    {
        var getServingsTask = ExportFromSQL<BX3Serving>(BX3SQL.BX3Serving);
        var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3ServingDescription);

        await Task.WhenAll(getServingsTask, getDescriptionsTask);

        var servings = await getServingsTask;
        // The lookup lets each serving fetch its descriptions by key; for example, three
        // descriptions with IdOfParent 7 all go to serving 7.
        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

        foreach (var serving in servings)
        {
            serving.Descriptions = descriptionsById.GetValueOrEmpty(serving.Id).ToList();
        }

        await ImportInBestmix(servings, options);
    }
}
