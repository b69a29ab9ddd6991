/*
 * Migrates BX3 ingredient price lists with their descriptions and prices. Three queries over the
 * selected folders start together, and after all of them finish the descriptions and prices are
 * grouped by parent id and attached to each price list before ImportInBestmix runs.
 */
using System.Linq;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.DataMigration.BX3DataMigrators;


public class BX3IngredientPricelistDataMigrator(IDataMigrationSettings importSettings)
    : DataMigratorBase<IngredientPricelist, BX3IngredientPricelist>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<IngredientPricelist> options)
    {
        var folderCodes = await SelectedCodes<ListFolder>(options.SelectedFolders);
        
        var getIngredientPricelistsTask = ExportFromSQL<BX3IngredientPricelist>(BX3SQL.BX3IngredientPricelist,
            x =>
            {
                x.Parameters.AddWithValue("@FolderCodes", folderCodes);
            });
        
        var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3IngredientPricelistDescription,
            x =>
            {
                x.Parameters.AddWithValue("@FolderCodes", folderCodes);
            });
        
        var getIngredientPricelistPricesTask = ExportFromSQL<BX3IngredientPricelistPrice>(BX3SQL.BX3IngredientPricelistPrices,
            x =>
            {
                x.Parameters.AddWithValue("@FolderCodes", folderCodes);
            });
        
        // The three queries are all started before this await, so they run at the same time
        // instead of one after another.
        await Task.WhenAll(getIngredientPricelistsTask, getDescriptionsTask, getIngredientPricelistPricesTask);
        var ingredientPricelists = await getIngredientPricelistsTask;
        
        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
        // Description rows are grouped by IdOfParent and price rows by their own Id; a price list
        // with Id 7 gets every description whose IdOfParent is 7 and every price whose Id is 7.
        var pricesById = (await getIngredientPricelistPricesTask).ToLookup(x => x.Id);

        foreach (var entity in ingredientPricelists)
        {
            entity.Descriptions = descriptionsById.GetValueOrEmpty(entity.Id).ToList();
            entity.IngredientPriceValues = pricesById.GetValueOrEmpty(entity.Id).ToList();
        }
        
        await ImportInBestmix(ingredientPricelists, options);
    }
}
