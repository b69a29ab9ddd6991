/*
 * Migrates measures by reading measures and their descriptions with two concurrent queries,
 * attaching descriptions to each measure by parent id and importing all measures in one call.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3MeasureDataMigrator(IDataMigrationSettings importSettings) :
    DataMigratorBase<Measure, BX3Measure>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<Measure> options)
    {
        var getMeasuresTask = ExportFromSQL<BX3Measure>(BX3SQL.BX3Measure);
        var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3MeasureDescription);

        await Task.WhenAll([getMeasuresTask, getDescriptionsTask]);

        var measures = await getMeasuresTask;

        // A lookup keeps every description row per parent, so a measure with several descriptions
        // receives all of them.
        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

        foreach (var measure in measures)
        {
            measure.Descriptions = [.. descriptionsById.GetValueOrEmpty(measure.Id)];
        }

        await ImportInBestmix(measures, options);
    }
}
