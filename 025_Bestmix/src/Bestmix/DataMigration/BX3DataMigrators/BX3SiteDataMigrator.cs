/*
 * Migrates BX3 plants as Bestmix sites along one of two paths, chosen by the first option switch.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3SiteDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<Site, BX3Plant>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<Site> options)
    {
        // When the first switch is set, the plants come from the shadow query and are imported
        // without descriptions. Otherwise the regular plant query runs alongside the description
        // query, and each plant gets its descriptions by IdOfParent.
        if (options.Switches[0])
        {
            var plants = await ExportFromSQL<BX3Plant>(BX3SQL.BX3PlantShadow);
            await ImportInBestmix(plants, options);
        }
        else
        {
            var getPlantsTask = ExportFromSQL<BX3Plant>(BX3SQL.BX3Plant);
            var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3PlantDescription);

            await Task.WhenAll(getPlantsTask, getDescriptionsTask);

            var plants = await getPlantsTask;
            var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

            foreach (var plant in plants)
            {
                plant.Descriptions = descriptionsById.GetValueOrEmpty(plant.Id).ToList();
            }

            await ImportInBestmix(plants, options);
        }
    }
}
