/*
 * Moves ingredient customer overlays from a BX3 source into Bestmix. DoDataMigration turns the
 * selected folders into a code string and, for a BX3 migration only, turns the selected customers
 * into a second one. It then queries the overlays with both filters and imports them.
 * AddMissingDataToChunk loads each chunk's overlay values with the same customer filter and
 * attaches them to overlays by code and company code.
 */
using Microsoft.Data.SqlClient;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;
public class BX3IngredientCustomerOverlayDataMigrator : DataMigratorBase<IngredientCustomerOverlay, BX3IngredientCompanyOverlay>
{
    private string? _overlayFilter;
    public BX3IngredientCustomerOverlayDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
    {
    }

    public override async Task DoDataMigration(IDataMigrationOptions<IngredientCustomerOverlay> options)
    {
        string folderCodes = await SelectedCodes<ListFolder>(options.SelectedFolders);

        // The customer filter is set only for a BX3 migration. The same field is reused when each
        // chunk's values are loaded, so it must be assigned before ImportInBestmix runs.
        if(ImportSettings.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            _overlayFilter = await SelectedCodes<ListCustomer>(options.Ids);
        }

        List<BX3IngredientCompanyOverlay> importOverlays = await ExportFromSQL<BX3IngredientCompanyOverlay>(BX3SQL.BX3IngredientCompanyOverlays,
            configureParams: x =>
            {
                // A null filter is sent as DBNull.Value, because a parameter whose value is null
                // is not supplied to SQL Server. The cast to object lets ?? combine a string with
                // DBNull.
                x.Parameters.AddWithValue("@Codes", (object)_overlayFilter ?? DBNull.Value);
                x.Parameters.AddWithValue("@FolderCodes", String.Join(',', folderCodes));
            });

        // Import ingredient customer overlays
        await ImportInBestmix(importOverlays, options, BestmixToken.Field_IngredientCustomerOverlay, BestmixToken.Field_IngredientCustomerOverlays);
    }

    protected override async Task AddMissingDataToChunk(List<BX3IngredientCompanyOverlay> chunk, IDataMigrationOptions<IngredientCustomerOverlay> options)
    {
        // A null or empty chunk returns without running any query.
        if(chunk == null || chunk.Count == 0)
        {
            return;
        }

        long[] overlayIds = chunk.Select(x => x.Id).ToArray();

        // Values are grouped by the composite key, so an overlay only gets rows that match both
        // its Code and its CompanyCode. @Code limits them to the configured source.
        var overlaysTask = ExportDependencies<BX3IngredientCompanyOverlayValues, CompanyOverlayKey>(BX3SQL.BX3IngredientCompanyOverlayValues, overlayIds, x => new(x.Code, x.CompanyCode),
            x =>
        {
            x.Parameters.AddWithValue("@Codes", (object)_overlayFilter ?? DBNull.Value);
            x.Parameters.AddWithValue("@Code", ImportSettings.SourceCode);
        });

        await Task.WhenAll(overlaysTask);

        foreach(BX3IngredientCompanyOverlay entity in chunk)
        {
            var ovs = await overlaysTask;
            // A lookup with a freshly built key works because record keys compare by value. For
            // example, ("A", "C1") built here equals the key built from a value row with the same
            // two strings.
            entity.OverlayValues = ovs.GetValueOrEmpty(new(entity.Code, entity.CompanyCode)).ToList();
        }
    }

    private record CompanyOverlayKey(string Code, string CompanyCode);
}
