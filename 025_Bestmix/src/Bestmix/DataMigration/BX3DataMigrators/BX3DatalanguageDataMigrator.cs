/*
 * Loads data languages and their descriptions concurrently from the BX3 SQL source, attaches
 * descriptions by IdLang, and imports the languages. It then fetches the full list of data
 * languages through the migration API client and stores it on the shared client context as
 * AvailableDataLanguages.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3DatalanguageDataMigrator : DataMigratorBase<DataLanguage, BX3DataLanguage>
    {
        public BX3DatalanguageDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<DataLanguage> options)
        {
            var getDataLanguagesTask = ExportFromSQL<BX3DataLanguage>(BX3SQL.BX3DataLanguage);
            var getDescriptionsTask = ExportFromSQL<BX3DataLanguageDescription>(BX3SQL.BX3DataLanguageDescription);

            await Task.WhenAll(getDataLanguagesTask, getDescriptionsTask);

            var dataLanguages = await getDataLanguagesTask;
            // Descriptions are matched on IdLang rather than on an Id or parent id.
            var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdLang);

            foreach (var dataLanguage in dataLanguages)
            {
                dataLanguage.DataLanguageDescriptions = descriptionsById.GetValueOrEmpty(dataLanguage.IdLang).ToList();
            }

            await ImportInBestmix(dataLanguages, options);
            var clientContext = ImportSettings.ClientContext;
            // This read happens only after ImportInBestmix has been awaited, so the list is
            // fetched once the import has finished.
            var allListDataLanguages = await ImportSettings.Bx3MigrationApiClient.GetListObjects<ListDataLanguage>(null, false);
            clientContext.AvailableDataLanguages = allListDataLanguages.ToList();
        }
    }
}
