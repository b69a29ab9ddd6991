/*
 * Loads every cross-reference table referenced by an import/export configuration in a single batch
 * request and indexes the results by table id. GetCrossReferenceTables gathers the fourteen
 * optional table ids from the settings through AddCrossReferenceTableIdIfNeeded. It then calls the
 * shared business services once. The resulting dictionary has the form that the ExportHelper
 * constructor accepts.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;

using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System.Collections.Concurrent;

namespace Bestmix.ImportExport.Business.Helpers;

public class SharedImportExportHelper
{
    private readonly ISharedBusinessServices _businessServices;

    public SharedImportExportHelper(ISharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    public async Task<ConcurrentDictionary<int, CrossReferenceTable>> GetCrossReferenceTables(ConfigurationSettings configuration)
    {
        // Ids are collected in a fixed order, and settings that point at the same table contribute
        // that id more than once.
        var idsToFetch = new List<int>();

        AddCrossReferenceTableIdIfNeeded(configuration.AnimalTypeCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.CustomerCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.DimensionCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.IngredientCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.IngredientPricelistCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.DataLanguageCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.MultiblendProjectCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.NutrientCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.ProductMasterCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.RecipeCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.RecipeProjectCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.RecipeProjectTemplateCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.SiteCrossReferenceTableId, idsToFetch);
        AddCrossReferenceTableIdIfNeeded(configuration.UnitCrossReferenceTableId, idsToFetch);

        ConcurrentDictionary<int, CrossReferenceTable> crossReferenceTablesById;
        // When no tables are configured, the function call is skipped and an empty, non-null
        // dictionary is returned.
        if (idsToFetch.Any())
        {
            var getCrossReferenceTableResponse = await _businessServices.ExecuteFunction(
                NorrorelApiFunction.BatchGetByIds, new CrossReferenceTable(), new FunctionArgument()
                    .WithIntList(idsToFetch)
                    .WithBool(true));
            // The response payload is JSON text deserialized into the table list. The dictionary
            // key is each table's own Id, not its position in idsToFetch.
            var crossReferenceTables =
                getCrossReferenceTableResponse.Result.Json.FromJson<List<CrossReferenceTable>>();
            crossReferenceTablesById = crossReferenceTables.ToConcurrentDictionary(x => x.Id);
        }
        else
        {
            crossReferenceTablesById = new();
        }

        return crossReferenceTablesById;
    }
    /// <summary>
    /// Only a null id is skipped; zero or negative values are added as they are. The caller's list
    /// is modified in place.
    /// </summary>
    public void AddCrossReferenceTableIdIfNeeded(int? crossReferenceTableId, List<int> idsToFetch)
    {
        if (crossReferenceTableId != null)
        {
            idsToFetch.Add(crossReferenceTableId.Value);
        }
    }
}
