using Jaldatia.Domain.DataMigration.BX3;
using Jaldatia.Domain.DomainObjects;
using Jaldatia.DataMigration.Helpers;
using Jaldatia.DataMigration.Sql;

namespace Jaldatia.DataMigration.BX3DataMigrators;

/// <summary>
/// Migrates BX3 plants as sites. The first switch picks the shadow query, which imports plants
/// without descriptions.
/// </summary>
public class BX3SiteDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<Site, BX3Plant>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<Site> options)
    {
        // Options.Switches must hold at least one entry, or indexing throws.
        if (options.Switches[0])
        {
            var plants = await ExportFromSQL<BX3Plant>(BX3SQL.BX3PlantShadow);
            await ImportInJaldatia(plants, options);
        }
        else
        {
            var getPlantsTask = ExportFromSQL<BX3Plant>(BX3SQL.BX3Plant);
            var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3PlantDescription);

            await Task.WhenAll(getPlantsTask, getDescriptionsTask);

            var plants = await getPlantsTask;
            // Descriptions are matched to plants through IdOfParent.
            var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

            foreach (var plant in plants)
            {
                // Plants with no description rows get an empty list.
                plant.Descriptions = descriptionsById.GetValueOrEmpty(plant.Id).ToList();
            }

            await ImportInJaldatia(plants, options);
        }
    }
}
