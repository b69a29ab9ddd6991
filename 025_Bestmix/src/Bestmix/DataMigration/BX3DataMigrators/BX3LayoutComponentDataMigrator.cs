/*
 * Migrates layout components from source text rows: the components, their descriptions and their
 * formatted values come from three concurrent queries, are attached to each component by id and
 * are imported together.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3LayoutComponentDataMigrator(IDataMigrationSettings importSettings) :
    DataMigratorBase<LayoutComponent, BX3Text>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<LayoutComponent> options)
    {
        var getLayoutComponentsTask = ExportFromSQL<BX3Text>(BX3SQL.BX3Text);
        var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3TextDescription);
        var getValuesTask = ExportFromSQL<BX3DescriptionFormatted>(BX3SQL.BX3TextValues);

        // All three queries must finish before the lookups are built; the awaits that follow only
        // return finished results.
        await Task.WhenAll([getLayoutComponentsTask, getDescriptionsTask, getValuesTask]);

        var layoutComponents = await getLayoutComponentsTask;
        var columns = await getDescriptionsTask;

        var descriptionsById = columns.ToLookup(x => x.IdOfParent);
        var valuesById = (await getValuesTask).ToLookup(x => x.IdOfParent);

        foreach (var template in layoutComponents)
        {
            // Descriptions and formatted values are matched separately, both on parent id, so a
            // component can get one kind without the other.
            template.Descriptions = [.. descriptionsById.GetValueOrEmpty(template.Id)];
            template.DescriptionsFormatted = [.. valuesById.GetValueOrEmpty(template.Id)];
        }

        await ImportInBestmix(layoutComponents, options);
    }
}
