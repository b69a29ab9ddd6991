/*
 * Migrates BX3 periods as dimensions. The period rows and their descriptions are queried
 * concurrently. The descriptions are grouped by parent id and attached to each period, and the
 * periods are passed to the shared import.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3DimensionDataMigrator : DataMigratorBase<Dimension, BX3Period>
    {
        public BX3DimensionDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<Dimension> options)
        {
            var getDimensionsTask = ExportFromSQL<BX3Period>(BX3SQL.BX3Period);
            var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3PeriodDescription);
            await Task.WhenAll(getDimensionsTask, getDescriptionsTask);
            var dimensions = await getDimensionsTask;
            // Grouping by IdOfParent gives each dimension only the descriptions whose parent id
            // equals its Id. Descriptions whose parent id matches no period are never attached.
            var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
            foreach (var dimension in dimensions)
            {
                dimension.Descriptions = descriptionsById.GetValueOrEmpty(dimension.Id).ToList();
            }
            await ImportInBestmix(dimensions, options);
        }
    }
}
