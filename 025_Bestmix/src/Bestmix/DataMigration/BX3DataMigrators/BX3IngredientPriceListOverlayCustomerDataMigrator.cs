/*
 * Migrates BX3 ingredient price list company overlays into customer overlays. DoDataMigration
 * reads the overlay rows for the selected folders, narrowed for BX3 migrations to the selected
 * customers, and passes them to ImportInBestmix. AddMissingDataToChunk fetches the overlay values
 * for a chunk's ids and attaches them to each row by code and company code. Both queries read
 * _overlayFilter, so DoDataMigration has to set it before any chunk is filled.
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


public class BX3IngredientPriceListOverlayCustomerDataMigrator(IDataMigrationSettings importSettings)
    : DataMigratorBase<IngredientPricelistCustomerOverlay, BX3IngredientPricelistCompanyOverlay>(importSettings)
{
    /// <summary>
    /// Records compare by value, so a key built from a value row equals one built from an overlay
    /// row with the same Code and CompanyCode.
    /// </summary>
    private record OverlayKey(string Code, string CompanyCode);

    /// <summary>
    /// Set only for a migration from BX3; for any other migration type it stays null and is passed
    /// to both queries as a database null.
    /// </summary>
    private string _overlayFilter;
    
    public override async Task DoDataMigration(IDataMigrationOptions<IngredientPricelistCustomerOverlay> options)
    {
        var folderCodes = await SelectedCodes<ListFolder>(options.SelectedFolders);

        if (ImportSettings.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            // The selected customer ids are turned into the code string that both queries receive
            // as @Codes.
            _overlayFilter = await SelectedCodes<ListCustomer>(options.Ids);
        }

        var getIngredientPricelistOverlaysTask = ExportFromSQL<BX3IngredientPricelistCompanyOverlay>(
            BX3SQL.BX3IngredientPriceListCompanyOverlays,
            x =>
            {
                // The object cast lets ?? mix a string with DBNull, and DBNull.Value rather than
                // null is what sends a database NULL.
                x.Parameters.AddWithValue("@Codes", (object)_overlayFilter ?? DBNull.Value);
                x.Parameters.AddWithValue("@FolderCodes", string.Join(",", folderCodes));
            });

        await Task.WhenAll(getIngredientPricelistOverlaysTask);
        var ingredientPricelists = await getIngredientPricelistOverlaysTask;

        await ImportInBestmix(ingredientPricelists, options);
    }

    protected override async Task AddMissingDataToChunk(List<BX3IngredientPricelistCompanyOverlay> chunk,
        IDataMigrationOptions<IngredientPricelistCustomerOverlay> options)
    {
        if (chunk == null || chunk.Count == 0)
        {
            return;
        }

        var ids = chunk.Select(x => x.Id).ToArray();

        // The selector gives each value row its OverlayKey, and the loop below looks values up
        // with a key built the same way from each overlay.
        var overlaysTask = ExportDependencies<BX3IngredientPricelistCompanyOverlayValues, OverlayKey>(
            BX3SQL.BX3IngredientPriceListCompanyOverlayValues,
            ids,
            x => new OverlayKey(x.Code, x.CompanyCode),
            x =>
            {
                x.Parameters.AddWithValue("@Codes", (object)_overlayFilter ?? DBNull.Value);
            });
        
        await Task.WhenAll(overlaysTask);

        var overlays = await overlaysTask;
        
        foreach (var entity in chunk)
        {
            entity.OverlayValues = overlays.GetValueOrEmpty(new OverlayKey(entity.Code, entity.CompanyCode)).ToList();
        }
    }
}
