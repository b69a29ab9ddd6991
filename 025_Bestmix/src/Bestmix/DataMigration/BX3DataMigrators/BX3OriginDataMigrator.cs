/*
 * Loads origins and their descriptions concurrently, attaches each origin's descriptions by parent
 * Id, and imports the origins.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;

using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3OriginDataMigrator : DataMigratorBase<Origin, BX3Origin>
{
    public BX3OriginDataMigrator(IDataMigrationSettings importSettings) : base(importSettings) { }

    public override async Task DoDataMigration(IDataMigrationOptions<Origin> options)
    {
        // The first entry of options.Codes is bound to @Code, and a null entry becomes an empty
        // string. Codes must therefore hold at least one element, or the indexer throws before any
        // query starts.
        Task<List<BX3Origin>> getOriginsTask = ExportFromSQL<BX3Origin>(BX3SQL.BX3Origin, command => command.Parameters.AddWithValue("@Code", options.Codes[0] ?? string.Empty));
        Task<List<BX3Description>> getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3OriginDescription);

        await Task.WhenAll(getOriginsTask,
                           getDescriptionsTask);

        var origins = await getOriginsTask;

        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

        foreach (var origin in origins)
        {
            origin.Descriptions = descriptionsById[origin.Id].ToList();
        }

        await ImportInBestmix(origins, options);
    }
}
