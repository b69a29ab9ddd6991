/*
 * Migrates declaration sets from BX3 category-set rows and attaches their descriptions by parent
 * id. For the food application type only, it also attaches a list of origin parameters. The sets
 * are then passed to the shared import. The set, description and parameter queries run
 * concurrently and all finish before any joining.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3DeclarationSetDataMigrator : DataMigratorBase<DeclarationSet, BX3CategorySet>
    {
        public BX3DeclarationSetDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<DeclarationSet> options)
        {
            var getDeclarationSetsTask = ExportFromSQL<BX3CategorySet>(BX3SQL.BX3CategorySet);
            var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3CategorySetDescription);
            // The parameter query is filtered by the first option code. A null code is sent as an
            // empty string.
            var getParametersTask = ExportFromSQL<BX3Code>(BX3SQL.BX3OriginParameter, x => x.Parameters.AddWithValue("@Code", options.Codes[0] ?? string.Empty));
            await Task.WhenAll(getDeclarationSetsTask, getDescriptionsTask, getParametersTask);
            var declarationSets = await getDeclarationSetsTask;
            // Descriptions are grouped by IdOfParent so each set picks up only those whose parent
            // id equals its Id.
            var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
            var parameters = await getParametersTask;
            foreach (var declarationSet in declarationSets)
            {
                declarationSet.Descriptions = descriptionsById.GetValueOrEmpty(declarationSet.Id).ToList();
                // The same parameter result is assigned to every set rather than matched by id.
                // This happens only when the configured application type name equals the food
                // type's name.
                if (ImportSettings.ApplicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFood.Name)
                    declarationSet.Parameters = parameters;
            }
            await ImportInBestmix(declarationSets, options);
        }
    }
}
