/*
 * Loads compound pricelists, their descriptions and their price rows from the BX3 database in
 * parallel. It then groups the child rows by parent id, attaches them to each pricelist, and hands
 * the assembled pricelists to the Bestmix import.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3RecipePricelistDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<RecipePricelist, BX3CompoundPricelist>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<RecipePricelist> options)
    {
        var getRecipePricelistsTask = ExportFromSQL<BX3CompoundPricelist>(BX3SQL.BX3CompoundPricelist);
        var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3CompoundPricelistDescription);
        var getPricesTask = ExportFromSQL<BX3CompoundPricelistPrice>(BX3SQL.BX3CompoundPricelistPrices);

        // All three queries run at once, so the individual awaits below only unwrap results that
        // are already finished.
        await Task.WhenAll(getRecipePricelistsTask, getDescriptionsTask, getPricesTask);

        var recipePricelists = await getRecipePricelistsTask;
        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
        // Price rows are keyed by their own Id field and matched against the pricelist Id below,
        // whereas descriptions are keyed by IdOfParent.
        var pricesById = (await getPricesTask).ToLookup(x => x.Id);

        foreach (var recipePricelist in recipePricelists)
        {
            recipePricelist.Descriptions = descriptionsById.GetValueOrEmpty(recipePricelist.Id).ToList();
            recipePricelist.PriceValues = pricesById.GetValueOrEmpty(recipePricelist.Id).ToList();
        }

        await ImportInBestmix(recipePricelists, options);
    }
}
