/*
 * Migrates label definitions by reading every label template, attaching its descriptions and
 * importing all templates in one call. The description query starts only after the template query
 * has finished, so the two run one after the other.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3LabelDefinitionDataMigrator(IDataMigrationSettings importSettings) : 
    DataMigratorBase<LabelDefinition, BX3LabelTemplate>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<LabelDefinition> options)
    {
        var LabelDefinitions = await ExportFromSQL<BX3LabelTemplate>(BX3SQL.BX3LabelTemplate);

        var descriptionsByIdTask = ExportFromSQL<BX3Description>(BX3SQL.BX3LabelTemplateDescription);

        // Grouping by parent id lets a template with several description rows receive all of them.
        var descriptionsById = (await descriptionsByIdTask).ToLookup(x => x.IdOfParent);

        foreach (var LabelDefinition in LabelDefinitions)
        {
            LabelDefinition.Descriptions = [.. descriptionsById.GetValueOrEmpty(LabelDefinition.Id)];
        }

        await ImportInBestmix(LabelDefinitions, options);
    }
}
