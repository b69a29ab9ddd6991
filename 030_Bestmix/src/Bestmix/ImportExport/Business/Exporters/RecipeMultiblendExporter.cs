/*
 * Exports one multiblend recipe project into import/export data grouped by output file.
 * BeforeExport must run before Map, because it reads the working data set's unit and currency ids
 * and builds the converter and helpers that Map passes to ExportRecipeMultiblendMapper; until then
 * those fields are null. Map refuses projects containing blocked recipes unless the user may
 * ignore them. It also decides the stock flags before mapping. Export runs the shared base export
 * for this single project, then regroups the results so each file path holds one
 * ImportExportRecipeMultiblends wrapper.
 */
using System.Collections.Concurrent;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Multiblend;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Business.Mappers.Export;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.ImportExport.Business.Exporters;

/// <summary>
/// The project and its shared state come in through the constructor, so one instance serves only
/// this project.
/// </summary>
public class RecipeMultiblendExporter(RecipeMultiblend recipeMultiblend, RecipeMultiblendSharedState sharedState)
    : ExporterBase<RecipeMultiblend, ImportExportRecipeMultiblend>
{
    private readonly RecipeMultiblend _recipeMultiblend = recipeMultiblend;
    /// <summary>
    /// Shared with the materials helper and the mapper; Map re-syncs it for optimization on every
    /// call before mapping.
    /// </summary>
    private readonly RecipeMultiblendSharedState _sharedState = sharedState;

    #region members

    /// <summary>
    /// The CompositionUnitId of the current database
    /// </summary>
    private int? _compositionUnitId;

    /// <summary>
    /// The PriceWeightUnitId of the current database
    /// </summary>
    private int? _priceWeightUnitId;

    /// <summary>
    /// The CurrencyId of the current database
    /// </summary>
    private int? _currencyId;

    /// <summary>
    /// The ConsumptionWeightUnitId of the current database
    /// </summary>
    private int? _consumptionWeightUnitId;

    /// <summary>
    /// A unit converter wrapper object for unit converting consumption values
    /// </summary>
    private UnitConverterConsumption _unitConverterConsumption;

    /// <summary>
    /// A helper to initialize the FormulaData object.
    /// </summary>
    private FormulaDataHelper _formulaDataHelper;

    /// <summary>
    /// Helper for stock / contract stock / bin handling of the recipe materials
    /// </summary>
    private RecipeMultiblendMaterialsHelper _recipeMultiblendMaterialsHelper;

    #endregion

    public override async Task BeforeExport(Configuration configuration)
    {
        // Every id below comes from this one snapshot of the current context, so they describe the
        // same database state.
        var workingDataSet = new WorkingDataSet(BusinessServices.Context);
        _compositionUnitId = workingDataSet.UnitSystem.CompositionUnitId;
        _priceWeightUnitId = workingDataSet.PriceWeightUnitId;
        _currencyId = workingDataSet.CurrencyId;
        _consumptionWeightUnitId = workingDataSet.ConsumptionWeightUnitId;

        // Passing no override gives a converter in the working consumption unit and unit system.
        _unitConverterConsumption =
            await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);

        var visualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);
        _formulaDataHelper = new(BusinessServices, visualValuesHelper);

        // Built last, after the other helpers, from the same shared state and project the
        // constructor received.
        _recipeMultiblendMaterialsHelper = new(BusinessServices, _sharedState, _recipeMultiblend);  
    }

    public override async Task<TResult> Map<T, TResult>(T domainObject, Configuration configuration)
    {
        var recipeMultiblend = domainObject as RecipeMultiblend;

        // The second argument is passed as false here and in the feature checks below.
        var hasPermissionIgnoreBlockedRecipe = BusinessServices.Context.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false);
        // A single blocked recipe among the formulas is enough to skip the whole project. Each
        // formula is cast to ListRecipe to read its flag.
        if (!hasPermissionIgnoreBlockedRecipe && recipeMultiblend!.Formulas.Any(x => ((ListRecipe)x.Formula).BlockedRecipe))
        {
            Log(await CreateLogDomainKey(recipeMultiblend!, configuration), BestmixDomainType.Recipe.Name, BestmixToken.MsgBox_CannotExportProjectWithBlockedRecipes);
            // Returns default, which is null for a reference result, instead of mapped data; the
            // only trace of the refusal is the log entry above.
            return default;
        }

        await _sharedState.SyncDataForOptimization();

        // All three conditions must hold. For example, ApplyStock null, which does not equal true,
        // or a missing MultiblendGold feature leaves stock off even when the recipe asks for it.
        // Contract stock follows the same rule on its own flags.
        var calculateWithStock = _sharedState.ProjectTemplate.ApplyStock == true && recipeMultiblend!.CalculateWithStock && BusinessServices.Context.Permissions.HasFeature(BestmixFeature.MultiblendGold, false);
        var calculateWithContractStock = _sharedState.ProjectTemplate.ApplyContractStock == true && recipeMultiblend!.CalculateWithContractStock && BusinessServices.Context.Permissions.HasFeature(BestmixFeature.MultiblendGold, false);
        var calculateWithBinAllocation = false; //in export: not calculated
        var calculateWithTransfer = false;      //in export: not calculated

        bool isBatchProject = recipeMultiblend.IsBatchProject;
        bool isMultiSite = recipeMultiblend.IsMultiSite;
        bool isMultiDimension = recipeMultiblend.IsMultiDimension;

        #region Variables for Configuration

        var exportPrices = configuration.Settings.ExportPrices;
        var exportProductMasters = configuration.Settings.ExportProductMasters;

        #endregion

        // Starts empty, so when no selection table is configured the mapper receives an empty
        // collection, not null.
        NutrientSelectionValueCollection nutrientSelectionValues = new ();
        if (configuration.Settings.ExportNutrientSelectionTableId != null)
        {
            var nutSelTable = await BusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>(configuration.Settings.ExportNutrientSelectionTableId.Value, true);
            nutrientSelectionValues = nutSelTable.NutrientSelectionValues;
        }
            
        ImportExportRecipeMultiblend importExportRecipeMultiblend;
        using (NorrorelTracker.StartRequest($"ExportRecipeMultiblendMapper Map"))
        {
            importExportRecipeMultiblend = await ExportRecipeMultiblendMapper.Map(recipeMultiblend!, configuration, ExportHelper, IsCodeInfoValidAndLog, Log, _sharedState, _compositionUnitId, _priceWeightUnitId,
                _currencyId, _consumptionWeightUnitId, _unitConverterConsumption, _formulaDataHelper, _recipeMultiblendMaterialsHelper, calculateWithStock, calculateWithContractStock,
                calculateWithBinAllocation, calculateWithTransfer, isBatchProject, isMultiSite, isMultiDimension, exportPrices, exportProductMasters,
                BusinessServices, nutrientSelectionValues);
        }

        // The as cast yields null if TResult is not compatible with ImportExportRecipeMultiblend.
        return importExportRecipeMultiblend as TResult;
    }

    public override string ApplyPlaceholders<T, TResult>(string path, TResult importExport, T domainObject)
    {
        // Returns a null path at once, before the base class and the placeholders below touch it.
        if (path == null) return null;

        var importExportRecipeMultiblend = importExport as ImportExportRecipeMultiblend;
        // The base placeholders are applied first; the project-specific %Code%, %CustomerCode% and
        // %Description% follow on the result.
        path = base.ApplyPlaceholders(path, importExportRecipeMultiblend, domainObject);
        // The null-conditional access passes null as the value when importExport is not an
        // ImportExportRecipeMultiblend.
        path = FileHelper.ApplyPlaceholder(path, "%Code%", importExportRecipeMultiblend?.RecipeMultiblendProjectCode);
        path = FileHelper.ApplyPlaceholder(path, "%CustomerCode%", importExportRecipeMultiblend?.RecipeMultiblendProjectCustomerCode);
        path = FileHelper.ApplyPlaceholder(path, "%Description%", (domainObject as RecipeMultiblend)?.Description?.Text);

        return path;
    }

    public override async Task<ExportResult> Export(Configuration configuration)
    {
        // The base result is computed for a one-element list containing only this exporter's
        // project.
        var exportData = await GetMainExportResult(configuration, [_recipeMultiblend]);

        // Adjusts log entries in place before they are copied into the result.
        FinalizeExportLogs(exportData.Log);
		
        var result = new ExportResult
        {
            Log = exportData.Log,
            ExportData = [],
            Success = exportData.Success
        };
        // Items are grouped by target file. For example, two results for a.xml and one for b.xml
        // give two entries: one wrapper holding two projects and one holding one.
        var exportLookUp = exportData.ExportData.ToLookup(x => x.FilePath, x => x.ImportExport);
        foreach (var exportItem in exportLookUp)
        {
            result.ExportData.Add(new()
            {
                FilePath = exportItem.Key,
                ImportExport = new ImportExportRecipeMultiblends()
                {
                    RecipeMultiblendProjects = exportItem.OfType<ImportExportRecipeMultiblend>().ToList()
                }
            });
        }

        return result;
    }

    private static void FinalizeExportLogs(List<ImportExportLog> logs)
    {
        // A null or empty log list is left untouched.
        if (logs.IsNullOrEmpty()) return;
        foreach (var log in logs)
        {
            switch (log.TokenName)
            {
                // For this token the log is re-pointed at the sub-object, copying its type name
                // and key over the main ones. Logs with any other token keep their values.
                case nameof(BestmixToken.ErrMsg_ExportDoesNotSupportReplaceEntireComposition):
                    log.DomainTypeName = log.SubDomainTypeName;
                    log.DomainKey = log.SubDomainKey;
                    break;
            }
        }
    }

    public override async Task<string> CreateLogDomainKey<T>(T domainObject, Configuration configuration)
    {
        // Looks up code info for the ListRecipeMultiblend that shares the domain object's Id,
        // using the configuration's settings.
        var recipeMultiblendCodeInfo = await ExportHelper.GetCodeInfo<ListRecipeMultiblend>(domainObject.Id, configuration.Settings);
        // The key combines the project code with its customer code.
        var domainKey = ExportHelper.CreateLogDomainKey(recipeMultiblendCodeInfo.Code, recipeMultiblendCodeInfo.CustomerCode);

        return domainKey;
    }
}
