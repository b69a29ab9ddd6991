/*
 * Loads name systems from the BX3 database together with four kinds of child rows (descriptions,
 * ingredient codes, ingredient descriptions and sites). It attaches each child set to its parent
 * in memory and hands the assembled name systems to the shared import step. The five SQL exports
 * run concurrently and must all finish before grouping starts. Grouping relies on each child row
 * carrying its parent's id.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3NameSystemDataMigrator : DataMigratorBase<NameSystem, BX3NameSystem>
    {
        public BX3NameSystemDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<NameSystem> options)
        {
            var getNameSystemsTask = this.ExportFromSQL<BX3NameSystem>(BX3SQL.BX3NameSystem);
            var getDescriptionsTask = this.ExportFromSQL<BX3Description>(BX3SQL.BX3NameSystemDescription);
            var getIngredientCodesTask = this.ExportFromSQL<BX3NameSystemIngredientCode>(BX3SQL.BX3NameSystemIngredientCodes);
            var getIngredientDescriptionsTask =
                this.ExportFromSQL<BX3NameSystemIngredientDescription>(BX3SQL.BX3NameSystemIngredientDescriptions);
            var getSitesTask = this.ExportFromSQL<BX3Code>(BX3SQL.BX3NameSystemSites);
            // All five queries are started above before any await, so they can run at the same
            // time; once WhenAll returns, the awaits below only unwrap finished results.
            await Task.WhenAll(getNameSystemsTask, getDescriptionsTask, getIngredientCodesTask, getIngredientDescriptionsTask, getSitesTask);
            var nameSystems = await getNameSystemsTask;
            var descriptions = await getDescriptionsTask;
            var descriptionsById = descriptions.ToLookup(x => x.IdOfParent);
            var ingredientCodes = await getIngredientCodesTask;
            // Ingredient codes, ingredient descriptions and sites are grouped by their own Id,
            // which must equal the owning name system's Id; descriptions instead match on
            // IdOfParent.
            var ingredientCodesById = ingredientCodes.ToLookup(x => x.Id);
            var ingredientDescriptions = await getIngredientDescriptionsTask;
            var ingredientDescriptionsById = ingredientDescriptions.ToLookup(x => x.Id);
            var sites = await getSitesTask;
            var sitesById = sites.ToLookup(x => x.Id);

            foreach (var nameSystem in nameSystems)
            {
                // Example: two description rows with IdOfParent 5 both go, in query order, into a
                // new Descriptions list on the name system with Id 5.
                nameSystem.Descriptions = descriptionsById.GetValueOrEmpty(nameSystem.Id).ToList();
                nameSystem.IngredientCodes = ingredientCodesById.GetValueOrEmpty(nameSystem.Id).ToList();
                nameSystem.IngredientDescriptions = ingredientDescriptionsById.GetValueOrEmpty(nameSystem.Id).ToList();
                nameSystem.Sites = sitesById.GetValueOrEmpty(nameSystem.Id).ToList();
            }

            await this.ImportInBestmix(nameSystems, options);
        }
    }
}
