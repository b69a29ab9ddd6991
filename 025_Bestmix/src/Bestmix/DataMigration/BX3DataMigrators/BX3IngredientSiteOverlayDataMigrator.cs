/*
 * Migrates ingredient site overlays: DoDataMigration reads the overlay rows from the source
 * database, filtered by the selected folder codes and, for BX3 migrations, by the selected site
 * codes, then passes them to ImportInBestmix with the overlay tokens. AddMissingDataToChunk gives
 * each row of a chunk its overlay values, matched on code and plant code. Both queries read the
 * site filter from one instance field, so the chunk step sees the filter chosen by DoDataMigration
 * only when that method has run first on the same instance.
 */
using System.Data;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Microsoft.Data.SqlClient;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3IngredientSiteOverlayDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<IngredientSiteOverlay, BX3IngredientPlantOverlay>(importSettings)
{
    /// <summary>
    /// Set only in DoDataMigration and read by both queries; it keeps its last value across calls
    /// on the same instance.
    /// </summary>
    private string _overlayFilter;

    public override async Task DoDataMigration(IDataMigrationOptions<IngredientSiteOverlay> options)
    {
        var folderCodes = await SelectedCodes<ListFolder>(options.SelectedFolders);

        // For any other migration type the filter stays unset and is passed to both queries as a
        // database null.
        if (ImportSettings.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            _overlayFilter = await SelectedCodes<ListSite>(options.Ids);
        }

        var overlayValues = await ExportFromSQL<BX3IngredientPlantOverlay>(BX3SQL.BX3IngredientPlantOverlays,
                                                                           x =>
                                                                           {
                                                                               x.Parameters.AddWithValue("@Codes",
                                                                                                         (object)_overlayFilter ?? DBNull.Value);
                                                                               x.Parameters.AddWithValue("@FolderCodes",
                                                                                                         string.Join(",",
                                                                                                             folderCodes));
                                                                           });

        await ImportInBestmix(overlayValues, options, BestmixToken.Field_IngredientSiteOverlay,
                              BestmixToken.Field_IngredientSiteOverlays);
    }

    protected override async Task AddMissingDataToChunk(List<BX3IngredientPlantOverlay> chunk, IDataMigrationOptions<IngredientSiteOverlay> options)
    {
        // A null or empty chunk returns before any dependency query is started.
        if (chunk == null || chunk.Count == 0) return;

        // Ids of the chunk's rows, handed to ExportDependencies along with the key that groups the
        // returned values.
        long[] ids = [.. chunk.Select(x => x.Id)];

        var overlaysLookupTask = ExportDependencies<BX3IngredientPlantOverlayValues, SiteOverlayKey>(BX3SQL.BX3IngredientPlantOverlayValues, ids,
                                                    x => new SiteOverlayKey(x.Code, x.PlantCode),
                                                    x =>
                                                    {
                                                        x.Parameters.AddWithValue("@Codes", (object)_overlayFilter ?? DBNull.Value);
                                                        x.Parameters.AddWithValue("@Code", ImportSettings.SourceCode);
                                                    });

        await Task.WhenAll([overlaysLookupTask]);

        foreach (var entity in chunk)
        {
            // Awaiting a finished task only returns its result, so the lookup is fetched once per
            // chunk and reused for every entity.
            var overlaysLookup = await overlaysLookupTask;
            // SiteOverlayKey is a record, so a newly built key equals a grouped key with the same
            // code and plant code; for example ("A1", "P2") finds the values grouped under ("A1",
            // "P2") but not those under ("A1", "P3").
            entity.OverlayValues = [.. overlaysLookup.GetValueOrEmpty(new SiteOverlayKey(entity.Code, entity.PlantCode))];
        }
    }

    private record SiteOverlayKey(string Code, string PlantCode);
}
