/*
 * Migrates BX3 ingredient price list plant overlays into site overlays. DoDataMigration reads the
 * overlay rows for the selected folders, narrowed for BX3 migrations to the selected sites, and
 * hands them to ImportInBestmix. AddMissingDataToChunk loads the overlay values for a chunk's ids
 * and gives each row the values whose code and plant code match its own. The site filter lives in
 * _overlayFilter, which both queries read, so it has to be set before chunks are filled.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Microsoft.Data.SqlClient;

namespace Bestmix.DataMigration.BX3DataMigrators;


public class BX3IngredientPriceListOverlaySiteDataMigrator(IDataMigrationSettings importSettings)
    : DataMigratorBase<IngredientPricelistSiteOverlay, BX3IngredientPricelistPlantOverlay>(importSettings)
{
    /// <summary>
    /// Value equality of the record lets keys from value rows match keys from plant overlay rows
    /// with the same Code and PlantCode.
    /// </summary>
    private record PlantOverlayKey(string Code, string PlantCode);

    private string _overlayFilter;
    
    public override async Task DoDataMigration(IDataMigrationOptions<IngredientPricelistSiteOverlay> options)
    {
        var folderCodes = await SelectedCodes<ListFolder>(options.SelectedFolders);

        if (ImportSettings.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            // The codes of the selected sites become the @Codes filter for both the overlay query
            // and the values query.
            _overlayFilter = await SelectedCodes<ListSite>(options.Ids);
        }

        var getIngredientPricelistOverlaysTask = ExportFromSQL<BX3IngredientPricelistPlantOverlay>(
            BX3SQL.BX3IngredientPriceListPlantOverlays,
            x =>
            {
                x.Parameters.AddWithValue("@Codes", (object)_overlayFilter ?? DBNull.Value);
                x.Parameters.AddWithValue("@FolderCodes", string.Join(",", folderCodes));
            });

        await Task.WhenAll(getIngredientPricelistOverlaysTask);
        var ingredientPricelists = await getIngredientPricelistOverlaysTask;

        await ImportInBestmix(ingredientPricelists, options);
    }

    protected override async Task AddMissingDataToChunk(List<BX3IngredientPricelistPlantOverlay> chunk,
        IDataMigrationOptions<IngredientPricelistSiteOverlay> options)
    {
        if (chunk == null || chunk.Count == 0)
        {
            return;
        }

        var ids = chunk.Select(x => x.Id).ToArray();

        var overlaysTask = ExportDependencies<BX3IngredientPricelistPlantOverlayValues, PlantOverlayKey>(
            BX3SQL.BX3IngredientPriceListPlantOverlayValues,
            ids,
            x => new PlantOverlayKey(x.Code, x.PlantCode),
            x =>
            {
                // The same site filter as the overlay query, so values are read for the same set
                // of sites.
                x.Parameters.AddWithValue("@Codes", (object)_overlayFilter ?? DBNull.Value);
            });

        await Task.WhenAll(overlaysTask);

        var overlays = await overlaysTask;
        
        foreach (var entity in chunk)
        {
            // Each overlay gets a new list of the values keyed by its own Code and PlantCode.
            entity.OverlayValues = overlays.GetValueOrEmpty(new PlantOverlayKey(entity.Code, entity.PlantCode)).ToList();
        }
    }
}
