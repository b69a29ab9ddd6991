/*
 * Loads nutrient sets from the BX3 text analysis tables together with their descriptions and
 * selection rows, attaches the children to each set, and imports the result. The selection query
 * is adjusted to the application type before it runs. All three queries then run concurrently.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;

using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3NutrientSetDataMigrator : DataMigratorBase<NutrientSet, BX3TextAnalysis>
{
    public BX3NutrientSetDataMigrator(IDataMigrationSettings importSettings) : base(importSettings) { }

    public override async Task DoDataMigration(IDataMigrationOptions<NutrientSet> options)
    {
        Task<List<BX3TextAnalysis>> getNutrientSetsTask = ExportFromSQL<BX3TextAnalysis>(BX3SQL.BX3TextAnalysis);
        Task<List<BX3Description>> getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3TextAnalysisDescription);

        // For the feed application type, "NOT" is put in place of the <operator> placeholder in
        // the selection query; for any other type the placeholder is removed. This inverts
        // whatever condition follows the placeholder in that query.
        string includeExcludeNotKeyword = ImportSettings.ApplicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFeed.Name ? "NOT" : string.Empty;

        Task<List<BX3TextAnalysisSelection>> getTextAnalysisSelectionsTask = ExportFromSQL<BX3TextAnalysisSelection>(BX3SQL.BX3TextAnalysisSelections.Replace("<operator>", includeExcludeNotKeyword));

        await Task.WhenAll(getNutrientSetsTask,
                           getDescriptionsTask,
                           getTextAnalysisSelectionsTask);

        var nutrientSets = await getNutrientSetsTask;

        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
        // Selections are keyed by their own Id to match the set's Id, and a set without matches
        // gets an empty list.
        var nutrientSelectionsById = (await getTextAnalysisSelectionsTask).ToLookup(x => x.Id);

        foreach (var nutrientSet in nutrientSets)
        {
            nutrientSet.Descriptions = descriptionsById[nutrientSet.Id].ToList();
            nutrientSet.TextAnalysisSelection = nutrientSelectionsById[nutrientSet.Id].ToList();
        }

        await ImportInBestmix(nutrientSets, options);
    }
}
