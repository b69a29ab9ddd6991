/*
 * Loads articles and their descriptions from the BX3 SQL source concurrently, gives each article
 * the descriptions whose parent id matches its Id, then imports the articles.
 */
using Norrorel.Framework.Core;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DataMigration.BX3;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3ArticleDataMigrator : DataMigratorBase<Article, BX3Article>
    {
        public BX3ArticleDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)

        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<Article> options)
        {
            var getArticlesTask = ExportFromSQL<BX3Article>(BX3SQL.BX3Article, command =>
                                    {
                                        // The article query receives its @Packaging parameter as 0
                                        // through the command callback.
                                        command.Parameters.AddWithValue("@Packaging", 0);
                                    });
            var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3ArticleDescription);

            await Task.WhenAll(getArticlesTask, getDescriptionsTask);

            var articles = await getArticlesTask;
            // Grouping by IdOfParent lets each article find its rows in one lookup instead of
            // scanning the whole description list for every article.
            var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

            foreach (var at in articles)
            {
                at.Descriptions = descriptionsById.GetValueOrEmpty(at.Id).ToList();
            }

            await ImportInBestmix(articles, options);
        }
    }
}
