/*
 * Loads declaration categories from the BX3 database along with their descriptions and
 * alternative-set descriptions, attaches each child row to its parent category, and passes the
 * categories to the shared import. The three queries run concurrently and must all finish before
 * the join. Children are matched on their parent id.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3DeclarationCategoryDataMigrator : DataMigratorBase<DeclarationCategory, BX3DeclarationCategory>
    {
        public BX3DeclarationCategoryDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<DeclarationCategory> options)
        {
            var getDeclarationCategoriesTask = ExportFromSQL<BX3DeclarationCategory>(BX3SQL.BX3DeclarationCategory);
            // The description query text has a <descriptionsuffix> placeholder, which is replaced
            // with "Decl" before the query is sent.
            var getDescriptionsTask = ExportFromSQL<BX3DeclarationDescription>(BX3SQL.BX3DeclarationCategoryDescription.Replace("<descriptionsuffix>", "Decl"));
            var getAlternativeSetDescriptionsTask = ExportFromSQL<BX3AlternativeSetDeclarationDescription>(BX3SQL.BX3AlternativeSetDeclarationCategoryDescription);
            // If any query fails, WhenAll rethrows and nothing is imported. The awaits below only
            // read the results of tasks that have already finished.
            await Task.WhenAll(getDeclarationCategoriesTask, getDescriptionsTask, getAlternativeSetDescriptionsTask);
            var declarationCategories = await getDeclarationCategoriesTask;
            var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
            var alternativeSetDescriptionsById = (await getAlternativeSetDescriptionsTask).ToLookup(x => x.IdOfParent);
            foreach (var declarationCategory in declarationCategories)
            {
                // Each category gets only the rows whose IdOfParent equals its Id. Child rows
                // whose parent id matches no category are never attached.
                declarationCategory.DeclarationCategoryDescriptions = descriptionsById.GetValueOrEmpty(declarationCategory.Id).ToList();
                declarationCategory.AlternativeSetDescriptions = alternativeSetDescriptionsById.GetValueOrEmpty(declarationCategory.Id).ToList();
            }
            await ImportInBestmix(declarationCategories, options);
        }
    }
}
