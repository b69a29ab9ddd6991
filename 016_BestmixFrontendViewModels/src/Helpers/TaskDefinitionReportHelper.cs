/*
 * Exports reports described by a Configuration to files. The two public ExportAsync entry points
 * send item, overview and flash reports to ExportReportAsync, and every other configuration type
 * to ExportListReportAsync. ExportReportAsync builds a composite report from the selected report
 * definitions and entities, or reuses one the caller passes in. It then records which entity each
 * report belongs to, resolves the export path's placeholders per report, groups reports by
 * resolved path and writes one file per group. ExportListReportAsync picks a preview helper by
 * composed configuration type, builds spreadsheet sheets and writes them to a single file. Several
 * steps change the configuration's selections, such as product selection and the nutrient,
 * allergen and claim ids, so they run before anything reads those selections.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.NutrientSelectionTables;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers.FlashReports;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Helpers.IngredientReports;
using Bestmix.Frontend.ViewModels.Helpers.FormulaCompare;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendConsumptionReport;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendPricesReport;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Formatting = Newtonsoft.Json.Formatting;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Stateless helper. Every member is static and reaches the client context and API client
    /// through application-wide objects.
    /// </summary>
    public class TaskDefinitionReportHelper
    {
        /// <summary>
        /// Expression-bodied, so the client context is read anew on each access rather than
        /// captured once.
        /// </summary>
        private static INorrorelClientContext ClientContext => ViewModelBase.ApplicationServices.ClientContext;

        /// <summary>
        /// Read on each access from the current application, like ClientContext.
        /// </summary>
        private static INorrorelApiClient ApiClient =>
            NorrorelApplication.CurrentApplication.ApiClient;

        /// <summary>
        /// Exports a composite report the caller already built, so ExportReportAsync skips building
        /// and only resolves file names and writes. List reports are refused here because they are
        /// exported as spreadsheets, not as composite reports.
        /// </summary>
        public static async Task<FrontendTaskResult> ExportAsync(
            NorrorelCompositeReport reports,
            Configuration configuration)
        {
            Ensure.NotNull(reports);
            Ensure.NotNull(configuration);
            Ensure.NotEqual(configuration.ConfigurationType, BestmixConfigurationType.ListReport);
            return await ExportReportAsync(reports, null, configuration);
        }

        /// <summary>
        /// Entry point that builds the reports itself. Overview, item and flash configurations go
        /// to ExportReportAsync. Every other type, list reports included, is exported as a
        /// spreadsheet. inMemoryDomainObjects lets item reports use objects the caller already
        /// holds instead of loading them by id.
        /// </summary>
        public static async Task<FrontendTaskResult> ExportAsync(
                        ViewModelBase viewModel,
                        Configuration configuration,
            List<IDomainObject>? inMemoryDomainObjects = null)
        {
            Ensure.NotNull(viewModel);
            Ensure.NotNull(configuration);

            if (configuration.ConfigurationType == BestmixConfigurationType.OverviewReport
                || configuration.ConfigurationType == BestmixConfigurationType.ItemReport
                || configuration.ConfigurationType == BestmixConfigurationType.FlashReport)
            {
                return await ExportReportAsync(null, viewModel, configuration, inMemoryDomainObjects);
            }

            return await ExportListReportAsync(viewModel, configuration);
        }

        /// <summary>
        /// Either fills a new composite report (reports is null) or reuses the given one, and maps
        /// reports to entity ids in dicReports. Reports are then grouped by resolved file name and
        /// each group is written to its own file. When a target file is in use, a warning result is
        /// returned instead.
        /// </summary>
        private static async Task<FrontendTaskResult> ExportReportAsync(
                        NorrorelCompositeReport? reports,
                        ViewModelBase viewModel,
                        Configuration configuration,
            List<IDomainObject>? inMemoryDomainObjects = null)
        {
            // Sets the domain types that ObjectCollection2 may hold for each configuration type:
            // eight for item reports, three for overview reports and only Recipe for flash
            // reports. Any other type throws NotImplementedException before any work starts.
            List<Type>? possibleReportTypes = null;
            if (configuration.ConfigurationType == BestmixConfigurationType.ItemReport)
            {
                possibleReportTypes = new()
                {
                    typeof(Ingredient),
                    typeof(Recipe),
                    typeof(Ration),
                    typeof(RecipeProject),
                    typeof(RationProject),
                    typeof(Product),
                    typeof(ProductionOrder),
                    typeof(ProductionOrderProject)
                };
            }
            else if (configuration.ConfigurationType == BestmixConfigurationType.OverviewReport)
            {
                possibleReportTypes = new()
                {
                    typeof(Ingredient),
                    typeof(Recipe),
                    typeof(Ration)
                };
            }
            else if (configuration.ConfigurationType == BestmixConfigurationType.FlashReport)
            {
                possibleReportTypes = new()
                {
                    typeof(Recipe)
                };
            }
            if (!possibleReportTypes.Contains(configuration.Selections.ObjectCollection2.DomainType.DomainObjectType))
            {
                throw new NotImplementedException($"It's not implemented yet for type: {nameof(NorrorelDomainType.DomainObjectType)}");
            }

            // A blank ReportDefinition, passed as the domain object to the report builder when
            // reports are built from ids rather than from in-memory objects.
            IDomainObject _reportEntity = new ReportDefinition();
            // Maps each report to the entity id it was built for. ApplyPlaceHolders uses this to
            // fill entity-specific placeholders such as %Code% in the file name.
            Dictionary<INorrorelReport, int> dicReports = new();
            // A given composite is exported as is. Otherwise a new one is filled below, and the
            // flash path replaces it with the flash report's own composite.
            NorrorelCompositeReport _reports = reports ?? new NorrorelCompositeReport();
            List<int?> entityIds = new List<int?>();
            EntityIdBlobCollection objectCollectionToUseForEntities = new EntityIdBlobCollection();
            // Item reports for products take their entities from ObjectCollection3. If nothing is
            // selected there yet, the shared function that selects products from the selected
            // recipes runs first, so it must finish before ObjectCollection3 is read.
            if (configuration.DomainType3Name == BestmixDomainType.Product.Name &&
                configuration.ConfigurationType == BestmixConfigurationType.ItemReport)
            {
                if (configuration.Selections.ObjectCollection3.EntityIds.IsNullOrEmpty())
                {
                    SelectProductsBasedOnSelectedRecipesArg selectedRecipesArg = new(false, true, 1);
                    await viewModel.ExecuteSharedFunction(SharedFunction.SelectProductsBasedOnSelectedRecipes,
                        configuration, selectedRecipesArg);
                }

                objectCollectionToUseForEntities = configuration.Selections.ObjectCollection3;
            }
            else
            {
                objectCollectionToUseForEntities = configuration.Selections.ObjectCollection2;
            }
            // Only list objects with read permission become entity ids, so unreadable entities get
            // no report. Later loops call entityId.Value on these ids.
            entityIds.AddRange(objectCollectionToUseForEntities.ListObjects.Where(l => l.HasReadPermission)
                .Select(x => (int?)x.Id));
            // File layout choice: list report configurations export XLSX, an export path that
            // GetByFilePath resolves to TXT exports TXT, and otherwise the configured layout name
            // is used, or PDF when it is null.
            var exportFileLayoutTypeName = "";
            if (configuration.ConfigurationTypeName == BestmixConfigurationType.ListReport.Name)
            {
                exportFileLayoutTypeName = BestmixFileLayoutType.XLSX.Name;
            }
            else if (BestmixFileLayoutType.GetByFilePath(configuration.Settings.ExportFile)?.Name == BestmixFileLayoutType.TXT.Name)
            {
                exportFileLayoutTypeName = BestmixFileLayoutType.TXT.Name;
            }
            else
            {
                exportFileLayoutTypeName = configuration.Settings.FileLayoutName ??
                                           BestmixFileLayoutType.PDF.Name;
            }

            if (reports == null)
            {
                // The report definitions to run come from ObjectCollection1 and are loaded in one
                // batch call. They are keyed by id so the builder can look each one up.
                var reportDefinitionIds = configuration.Selections.ObjectCollection1.EntityIds;
                var result = await ApiClient.ExecuteFunction(NorrorelApiFunction.BatchGetByIds,
                    new ReportDefinition(),
                    new FunctionArgument()
                        .WithIntList(reportDefinitionIds));
                Dictionary<int, ReportDefinition> reportDefinitions =
                    result.Result.Json.FromJson<List<ReportDefinition>>()!.ToDictionary(x => x.Id);

                // Item reports with in-memory objects: each in-memory object gets its own report
                // set, built from the object itself, and the remaining selected entities are built
                // by id in chunks.
                if (configuration.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name &&
                    inMemoryDomainObjects.IsNotNullOrEmpty())
                {
                    // Tells the builder whether more than one entity is reported. The count covers
                    // all readable selected entities, not only the in-memory ones.
                    bool multipleItemReports = entityIds.Count > 1;
                    List<int?> inMemoryDomainObjectIds =
                        inMemoryDomainObjects.Select(x => (int?)x.Id).ToList();

                    ConfigurationSettings settings = configuration.Settings;
                    // True only when every in-memory object is a Formula. In that case the report
                    // data for all formulas is fetched once, before the loop, and each object
                    // later takes its slice. The branch is reached only with a non-empty list.
                    var processedMemoryObjectsAreOfTypeFormula =
                        inMemoryDomainObjects.OfType<Formula>().Count() == inMemoryDomainObjects.Count;
                    FormulasGetReportDataResult? formulasResult = null;
                    if (processedMemoryObjectsAreOfTypeFormula)
                    {
                        // Combines the excluded data source categories of all loaded report
                        // definitions into the single set used for the shared fetch.
                        var excludedDataSourceCategories =
                            FrontEndReportHelper.IntersectExcludedDataSourceCategories(reportDefinitions.Values.Select(
                                x => x.ExcludedDataSourceCategories));

                        // The argument collects the distinct customers, sites and animal types,
                        // the ingredient ids from every formula composition, and the recipe and
                        // formula ids. A configured AnimalTypeId replaces the formulas' own animal
                        // types: with AnimalTypeId 7, the list is [7] whatever the formulas hold.
                        FormulasGetReportDataArg formulasGetReportDataArg = new FormulasGetReportDataArg(
                            reportDefinitionIds.ToList(),
                            excludedDataSourceCategories,
                            inMemoryDomainObjects.OfType<Formula>().Select(x => x.CustomerId).Distinct().ToList(),
                            inMemoryDomainObjects.OfType<Formula>().Select(x => x.SiteId).Distinct().ToList(),
                            inMemoryDomainObjects.OfType<Formula>().SelectMany(innerList => innerList.Composition)
                                .Where(x => x.IsIngredient).Select(x => x.Id).ToList(),
                            inMemoryDomainObjects.OfType<Recipe>().Select(x => x.Id).ToList(),
                            inMemoryDomainObjects.OfType<Formula>().Select(x => x.Id).ToList(),
                            settings.NutrientSelectionTableForFormulaId,
                            settings.NutrientSelectionTableForIngredientId,
                            settings.AnimalTypeId.HasValue
                                ? new List<int>() { settings.AnimalTypeId.Value }
                                : inMemoryDomainObjects.OfType<Formula>().Select(x => x.AnimalTypeId).Distinct()
                                    .ToList(),
                            settings.AllergenSelectionTableForRecipeId,
                            settings.AllergenSelectionTableId,
                            settings.MaterialClaimSelectionTableId);
                        // One API call returns the report data for all in-memory formulas
                        // together.
                        var responseFormulaGetReportData =
                            await viewModel.ExecuteFunction(ApiFunction.FormulasGetReportData, new Recipe(),
                                formulasGetReportDataArg);
                        formulasResult =
                            responseFormulaGetReportData.Result.Json.FromJson<FormulasGetReportDataResult>();
                    }

                    // Each in-memory object gets its own builder call with a one-id list and the
                    // object itself. For formulas, the matching slice of the shared result is
                    // picked by id, customer, site and animal type, using the same AnimalTypeId
                    // override as the fetch.
                    foreach (var domainObject in inMemoryDomainObjects)
                    {
                        FormulaGetReportDataResult? formulaResult = null;
                        if (processedMemoryObjectsAreOfTypeFormula)
                        {
                            Formula formula = (Formula)domainObject;
                            formulaResult = formulasResult.GetFormulaGetReportDataResult(domainObject.Id,
                                formula.CustomerId, formula.SiteId,
                                settings.AnimalTypeId ?? formula.AnimalTypeId);
                        }

                        await FrontEndReportHelper.AddReportDefinitionV2(viewModel, _reports, configuration,
                            reportDefinitionIds,
                            reportDefinitions,
                            new List<int?>() { domainObject.Id }, null,
                            multipleItemReports, null, domainObject, formulaResult);
                    }

                    // Selected entities without an in-memory object are built by id. Except is a
                    // set operation, so it also drops duplicate ids.
                    var entityWithoutAMemoryObject = entityIds.Except(inMemoryDomainObjectIds);
                    if (entityWithoutAMemoryObject.IsNotNullOrEmpty())
                    {
                        // The chunk size comes from the ChunkSizeItemReports app setting. TryParse
                        // sets the out value to 0 when parsing fails, so 50 is put back when the
                        // setting is missing or not a number. For example, 120 ids with size 50
                        // become chunks of 50, 50 and 20.
                        var chunkSize = 50;
                        if (!int.TryParse(ConfigurationAppSettings.Get("ChunkSizeItemReports"), out chunkSize))
                        {
                            chunkSize = 50;
                        }
                        var chunks = entityWithoutAMemoryObject.Chunk(chunkSize).ToList();
                        // Wraps the chunked build in a StopWatchTimer labelled with the chunk
                        // count and chunk size, under the performance tracking category.
                        using (new StopWatchTimer(
                                   $"Item Report: Performance Improvement Flow: Amount of Chunks {chunks.Count}, ChunkSize {chunkSize}",
                                   NorrorelTrackCategory.Performance_TaskRunStep))
                        {
                            // Each chunk is one builder call that shares the report definitions
                            // and the multipleItemReports flag, with the blank report entity as
                            // the domain object.
                            foreach (var chunkIds in chunks)
                            {
                                await FrontEndReportHelper.AddReportDefinitionV2(viewModel, _reports, configuration,
                                    reportDefinitionIds,
                                    reportDefinitions, chunkIds.ToList(), null, multipleItemReports,
                                    null, _reportEntity);
                            }
                        }
                    }
                    // Reports are matched to entities by position: in-memory ids first, then the
                    // remaining ids, each taking one report per report definition. With entities A
                    // and B and three definitions, reports 0–2 map to A and reports 3–5 map to B.
                    // So _reports must be filled in exactly this order and count.
                    int loop = 0;
                    foreach (int? entityId in inMemoryDomainObjectIds.Concat(entityWithoutAMemoryObject))
                    {
                        foreach (int _ in reportDefinitionIds)
                        {
                            dicReports[_reports[loop++]] = entityId.Value;
                        }
                    }
                }
                else if (configuration.ConfigurationTypeName ==
                         BestmixConfigurationType.ItemReport.Name)
                {
                    // Without in-memory objects, every readable selected entity is built by id in
                    // chunks, with the same chunk size rule as above.
                    var chunkSize = 50;
                    if (!int.TryParse(ConfigurationAppSettings.Get("ChunkSizeItemReports"), out chunkSize))
                    {
                        chunkSize = 50;
                    }
                    var chunks = entityIds.Chunk(chunkSize).ToList();
                    using (new StopWatchTimer(
                                $"Item Report: Performance Improvement Flow: Amount of Chunks {chunks.Count}, ChunkSize {chunkSize}",
                                   NorrorelTrackCategory.Performance_TaskRunStep))
                    {
                        // The flag is computed over all entities, not per chunk, so a
                        // single-entity chunk still counts as multiple when more entities were
                        // selected.
                        var multipleItemReports = entityIds.Count > 1;
                        foreach (var chunkIds in chunks)
                        {

                            await FrontEndReportHelper.AddReportDefinitionV2(viewModel, _reports, configuration, reportDefinitionIds,
                                reportDefinitions, chunkIds.ToList(), null, multipleItemReports,
                                null, _reportEntity);
                        }
                    }

                    // Same positional mapping as above: the entity order of entityIds, one report
                    // per report definition.
                    int loop = 0;
                    foreach (int? entityId in entityIds)
                    {
                        foreach (int _ in reportDefinitionIds)
                        {
                            dicReports[_reports[loop++]] = entityId.Value;
                        }
                    }
                }
                else if (configuration.ConfigurationTypeName ==
                         BestmixConfigurationType.OverviewReport.Name)
                {
                    // Overview reports cover all selected entities together in one call, with
                    // multipleItemReports false. No entity mapping is recorded, so their file
                    // names get only the general and report code placeholders.
                    await FrontEndReportHelper.AddReportDefinition(viewModel, _reports, configuration, reportDefinitionIds,
                        reportDefinitions, entityIds, null, false,
                        null, _reportEntity);
                }
                else if (configuration.ConfigurationTypeName ==
                         BestmixConfigurationType.FlashReport.Name)
                {
                    // Flash reports are built by FlashReportViewModelHelper. Its composite
                    // replaces the one created above, and the timer is labelled with the number of
                    // selected recipes.
                    using (var stopWatchTimer = new StopWatchTimer(
                               $"Flash Reporting: Amount of Recipes {configuration.Selections.ObjectCollection2.EntityIds.Count}",
                               NorrorelTrackCategory.Performance_TaskRunStep))
                    {
                        _reports = (await FlashReportViewModelHelper.CreateFlashReport(ApiClient, ClientContext, configuration, stopWatchTimer)).Reports;
                    }

                    // Without any % in the export path, all flash reports go to that one file at
                    // once and the method returns. The per-report naming below applies only when
                    // the path has placeholders.
                    if (!configuration.Settings.ExportFile.Contains("%"))
                    {
                        var fileName = configuration.Settings.ExportFile;
                        if (FileHelper.IsFileInUse(fileName))
                        {
                            return FrontendTaskResult.Warning(null,
                                BestmixToken.ErrMsg_CannotSaveReportBecauseIsOpen);
                        }

                        ReportCreatePrintExportHelper.ProcessReport(_reports, false, fileName,
                            exportFileLayoutTypeName);
                        return FrontendTaskResult.Success();
                    }

                    // Positional mapping for flash reports, again one report per report definition
                    // for each entity.
                    int loop = 0;
                    foreach (int? entityId in entityIds)
                    {
                        foreach (int _ in reportDefinitionIds)
                        {
                            dicReports[_reports[loop++]] = entityId.Value;
                        }
                    }
                }
            }
            else if (configuration.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name
                     || configuration.ConfigurationTypeName ==
                     BestmixConfigurationType.FlashReport.Name)
            {
                if (!configuration.Settings.ExportFile.Contains("%"))
                {
                    var fileName = configuration.Settings.ExportFile;
                    if (FileHelper.IsFileInUse(fileName))
                    {
                        return FrontendTaskResult.Warning(null,
                            BestmixToken.ErrMsg_CannotSaveReportBecauseIsOpen);
                    }

                    ReportCreatePrintExportHelper.ProcessReport(_reports, false, fileName, exportFileLayoutTypeName);
                    return FrontendTaskResult.Success();
                }

                // Report definition ids here come from ObjectCollection1's readable list objects,
                // so each entity takes as many reports as there are readable definitions.
                var reportDefinitionIds = configuration.Selections.ObjectCollection1.ListObjects.Where(l => l.HasReadPermission).Cast<IHasId>()
                    .Select(x => x.Id);
                int loop = 0;
                foreach (int? entityId in entityIds)
                {
                    foreach (int _ in reportDefinitionIds)
                    {
                        dicReports[_reports[loop++]] = entityId.Value;
                    }
                }
            }

            // One timestamp for the whole export, so %Date% and %Time% resolve the same in every
            // file name.
            DateTime now = DateTime.Now;
            Dictionary<string, NorrorelCompositeReport> reportsToExport = new();
            // Reports whose names resolve to the same path share one composite and one file. For
            // example, an ExportFile of "%Code%.pdf" with two definitions for one entity puts both
            // reports in that file. Every target is checked before the write loop starts, so an
            // in-use file means no file of this export is written.
            foreach (var report in _reports)
            {
                var fileName = configuration.Settings.ExportFile;
                // Overview reports have no entries in dicReports, so only the non-entity
                // placeholders and the report code are applied. Every other type looks up its
                // report's entity there.
                if (configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name)
                {
                    fileName = ApplyPlaceHolders(fileName, report, now);
                }
                else
                {
                    fileName = ApplyPlaceHolders(fileName, report, configuration, dicReports[report], now);
                }

                if (!reportsToExport.ContainsKey(fileName))
                {
                    reportsToExport[fileName] = new NorrorelCompositeReport();
                }

                reportsToExport[fileName].Add(report);

                if (FileHelper.IsFileInUse(fileName))
                {
                    return FrontendTaskResult.Warning(null,
                        BestmixToken.ErrMsg_CannotSaveReportBecauseIsOpen);
                }
            }

            // Writes each group with the file layout chosen above.
            foreach (var kv in reportsToExport)
            {
                var fileName = kv.Key;
                ReportCreatePrintExportHelper.ProcessReport(kv.Value, false, fileName,
                    exportFileLayoutTypeName);
            }
            return FrontendTaskResult.Success();
        }

        /// <summary>
        /// Fills the placeholders that depend on no report: Windows user name, time as HHmmss, date
        /// as yyyyMMdd, and the session user's full name. A time of 14:05:09 gives %Time% = 140509.
        /// </summary>
        private static string ApplyPlaceHolders(string exportFilePath, DateTime placeHolderDateTime)
        {
            return exportFilePath.ApplyPlaceholder("%WindowsUser%", Environment.UserName)
                .ApplyPlaceholder("%Time%", placeHolderDateTime.ToString("HHmmss"))
                .ApplyPlaceholder("%Date%", placeHolderDateTime.ToString("yyyyMMdd"))
                .ApplyPlaceholder("%Name%", ClientContext.Session.UserFullname);
        }

        /// <summary>
        /// Adds %ReportDefinitionCode% on top of the general placeholders, reading the report
        /// through IHasCode for its code.
        /// </summary>
        private static string ApplyPlaceHolders(string exportFilePath, INorrorelReport report,
            DateTime placeHolderDateTime)
        {
            return ApplyPlaceHolders(exportFilePath, placeHolderDateTime)
                .ApplyPlaceholder("%ReportDefinitionCode%", (report as IHasCode).Code);
        }

        /// <summary>
        /// Adds the entity placeholders after the report-level ones. The lookup tables are built
        /// only when the original path contains %, and they are built anew on each call from the
        /// configuration's selections.
        /// </summary>
        private static string ApplyPlaceHolders(string exportFilePath, INorrorelReport report,
            Configuration configuration, int entityId, DateTime placeHolderDateTime)
        {
            var result = ApplyPlaceHolders(exportFilePath, report, placeHolderDateTime);
            if (exportFilePath.Contains("%"))
            {
                Dictionary<int, string> entityCodes = new Dictionary<int, string>();
                Dictionary<int, string> entityDescriptions = new Dictionary<int, string>();
                Dictionary<int, string> entityCustomerCodes = new Dictionary<int, string>();
                Dictionary<int, int?> entityVersions = new Dictionary<int, int?>();
                Dictionary<int, string> entityAnimalTypeCodes = new Dictionary<int, string>();
                Dictionary<int, string> entityAnimalTypeDescription = new Dictionary<int, string>();
                Dictionary<int, string> entitySiteCodes = new Dictionary<int, string>();
                Dictionary<int, string> entitySiteDescriptions = new Dictionary<int, string>();

                // The tables are passed by ref, and the method only adds entries to them.
                GetInformationForPlaceholders(configuration, ref entityCodes, ref entityDescriptions,
                    ref entityCustomerCodes, ref entityVersions, ref entityAnimalTypeCodes,
                    ref entityAnimalTypeDescription, ref entitySiteCodes, ref entitySiteDescriptions);

                // Each value is looked up by the report's entity id. For entity 12 with code "A1"
                // and version 3, "%Code%_%Version%.pdf" becomes "A1_3.pdf".
                result = result.ApplyPlaceholder("%Code%", entityCodes.GetValueForKey(entityId))
                    .ApplyPlaceholder("%Description%", entityDescriptions.GetValueForKey(entityId))
                    .ApplyPlaceholder("%CustomerCode%", entityCustomerCodes.GetValueForKey(entityId))
                    .ApplyPlaceholder("%Version%", entityVersions.GetValueForKey(entityId).ToString())
                    .ApplyPlaceholder("%AnimalTypeCode%", entityAnimalTypeCodes.GetValueForKey(entityId))
                    .ApplyPlaceholder("%AnimalTypeDescription%",
                        entityAnimalTypeDescription.GetValueForKey(entityId))
                    .ApplyPlaceholder("%SiteCode%",
                        entitySiteCodes.GetValueForKey(entityId))
                    .ApplyPlaceholder("%SiteDescription%",
                        entitySiteDescriptions.GetValueForKey(entityId));
            }

            return result;
        }

        /// <summary>
        /// Builds per-entity lookup tables from the same collection ExportReportAsync uses for
        /// entity ids: ObjectCollection3 for product item reports, otherwise ObjectCollection2,
        /// readable objects only. Only objects with a code and description are included. Each
        /// optional table gets an entry only when the object implements the matching interface.
        /// Dictionary.Add throws if an id appears twice.
        /// </summary>
        private static void GetInformationForPlaceholders(Configuration configuration,
            ref Dictionary<int, string> entityCodes,
            ref Dictionary<int, string> entityDescriptions, ref Dictionary<int, string> entityCustomerCodes,
            ref Dictionary<int, int?> entityVersions,
            ref Dictionary<int, string> entityAnimalTypeCodes,
            ref Dictionary<int, string> entityAnimalTypeDescription, ref Dictionary<int, string> entitySiteCodes,
            ref Dictionary<int, string> entitySiteDescriptions)
        {
            EntityIdBlobCollection objectCollectionToUseForEntities = new EntityIdBlobCollection();
            if (configuration.DomainType3Name == BestmixDomainType.Product.Name &&
                configuration.ConfigurationType == BestmixConfigurationType.ItemReport)
            {
                objectCollectionToUseForEntities = configuration.Selections.ObjectCollection3;
            }
            else
            {
                objectCollectionToUseForEntities = configuration.Selections.ObjectCollection2;
            }

            foreach (IListObjectWithCodeDesc listObject in objectCollectionToUseForEntities.ListObjects.Where(l => l.HasReadPermission).OfType<IListObjectWithCodeDesc>()
                         .ToList())
            {
                entityCodes.Add(listObject.Id, listObject.Code);
                entityDescriptions.Add(listObject.Id, listObject.DescriptionText);

                if (listObject is IHasCustomer has)
                {
                    // Objects without a customer get the default text of the no-customers label
                    // token instead of a code.
                    var customerCode = has.Customer != null
                        ? has.Customer.Code
                        : BestmixToken.UiLabel_NoCustomers.TokenDefaultValue;
                    entityCustomerCodes.Add(listObject.Id, customerCode);
                }

                if (listObject is IHasAnimalType hasAnimal)
                {
                    entityAnimalTypeCodes.Add(listObject.Id,
                        hasAnimal.AnimalType.Code);
                    entityAnimalTypeDescription.Add(listObject.Id,
                        hasAnimal.AnimalType.DescriptionText);
                }

                if (listObject is IHasSite hasSite)
                {
                    entitySiteCodes.Add(listObject.Id,
                        hasSite.Site.Code);
                    entitySiteDescriptions.Add(listObject.Id,
                        hasSite.Site.DescriptionText);
                }

                // Ration list objects are left out of the version table, so %Version% has no entry
                // for rations.
                if (listObject is IHasVersion hasVersion && listObject.GetType() !=
                    BestmixDomainType.Ration.ListObjectType)
                {
                    entityVersions.Add(listObject.Id, hasVersion.DisplayVersion);
                }
            }
        }

        /// <summary>
        /// Builds spreadsheet sheets for a list report with the helper that matches the composed
        /// configuration type, then exports them to a single file. Selections are filled and
        /// filtered before any helper reads the configuration.
        /// </summary>
        private static async Task<FrontendTaskResult> ExportListReportAsync(ViewModelBase viewModel,
            Configuration configuration)
        {
            // Only the non-entity placeholders apply, since a list report produces one file.
            string exportFileName = ApplyPlaceHolders(configuration.Settings.ExportFile, DateTime.Now);
            NorrorelSpreadsheetControl? spreadsheetControl = null;

            // The spreadsheet control is a WPF control, and WPF controls need an STA thread. On an
            // MTA thread it is therefore created through the application dispatcher, and otherwise
            // on the current thread.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(() => spreadsheetControl = new NorrorelSpreadsheetControl()));
            }
            else
            {
                spreadsheetControl = new NorrorelSpreadsheetControl();
            }

            var layout = string.Empty;
            var spreadsheetSheets = new List<NorrorelSpreadsheetSheet>();
            // The layout stays empty unless a spreadsheet definition is configured. In that case
            // its stored layout is passed both to the sheet helper and to the export.
            if (configuration.Settings.SpreadsheetDefinitionId.HasValue)
            {
                SpreadsheetDefinition spreadsheetDefinition =
                    await ApiClient.Get<SpreadsheetDefinition>(
                        configuration.Settings.SpreadsheetDefinitionId.Value);
                layout = spreadsheetDefinition!.Layout;
            }

            // Formula compare and ingredient analysis reports get ObjectCollection2 replaced by
            // the ids from the ingredient nutrient selection table, then unreadable entries are
            // removed.
            if (BestmixConfigurationComposedType.IsListReportFormulaCompare(configuration
                    .ConfigurationComposedTypeName) ||
                configuration.ConfigurationComposedTypeName ==
                BestmixConfigurationComposedType.ListReportIngredientAnalysisValues
                    .Name)
            {
                await FillObjectCollectionWithNutrientsIds(configuration);
                RemoveEntitiesNoReadPermission(configuration.Selections.ObjectCollection2);
            }

            // Allergen and claim reports fill ObjectCollection2 with allergen selection ids and
            // ObjectCollection3 with claim selection ids, then remove unreadable entries from
            // both.
            if (configuration.ConfigurationComposedTypeName ==
                BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims
                    .Name)
            {
                await FillObjectCollectionWithAllergensIds(configuration);
                await FillObjectCollectionWithClaimsIds(configuration);
                RemoveEntitiesNoReadPermission(configuration.Selections.ObjectCollection2);
                RemoveEntitiesNoReadPermission(configuration.Selections.ObjectCollection3);
            }

            // As with item reports, products are selected from the chosen recipes when the report
            // is about products and none are selected yet.
            if (configuration.DomainType3Name == BestmixDomainType.Product.Name &&
                configuration.Selections.ObjectCollection3.EntityIds.IsNullOrEmpty())
            {
                SelectProductsBasedOnSelectedRecipesArg selectedRecipesArg = new(false, true, 1);
                await viewModel.ExecuteSharedFunction(SharedFunction.SelectProductsBasedOnSelectedRecipes,
                    configuration, selectedRecipesArg);
            }

            // Dispatches on the composed type name. Each branch wraps the layout and configuration
            // in that report's shared state and lets its preview helper create the sheets.
            if (((NorrorelEnum)configuration.ConfigurationComposedType).Name ==
                BestmixConfigurationComposedType.ListReportIngredientPrices.Name)
            {
                SharedIngredientPrices shared = new()
                {
                    Layout = layout,
                    Configuration = configuration
                };
                var helper = new IngredientPricesPreviewHelper(viewModel, shared);
                spreadsheetSheets = await helper.CreateDataSheets();
            }
            else if (((NorrorelEnum)configuration.ConfigurationComposedType).Name ==
                     BestmixConfigurationComposedType
                         .ListReportIngredientAnalysisValues.Name)
            {
                SharedIngredientAnalysis shared = new()
                {
                    Layout = layout,
                    Configuration = configuration
                };
                var helper = new IngredientAnalysisPreviewHelper(viewModel, shared);
                spreadsheetSheets = await helper.CreateDataSheets();
            }
            else if (((NorrorelEnum)configuration.ConfigurationComposedType).Name ==
                     BestmixConfigurationComposedType.ListReportProductCompare.Name)
            {
                SharedProductCompare shared = new()
                {
                    Layout = layout,
                    Configuration = configuration
                };
                var helper = new ProductComparePreviewHelper(viewModel, shared);
                spreadsheetSheets = await helper.CreateDataSheets();
            }
            else if (((NorrorelEnum)configuration.ConfigurationComposedType).Name ==
                     BestmixConfigurationComposedType.ListReportRecipeCompare.Name ||
                     ((NorrorelEnum)configuration.ConfigurationComposedType).Name ==
                     BestmixConfigurationComposedType.ListReportRationCompare.Name)
            {
                SharedFormulaCompare shared = new()
                {
                    Layout = layout,
                    Configuration = configuration
                };
                // Ration and recipe compare share one state type but use different preview
                // helpers.
                if (configuration.ConfigurationComposedTypeName ==
                    BestmixConfigurationComposedType.ListReportRationCompare.Name)
                {

                    var helper = new RationComparePreviewHelper(viewModel, shared);
                    spreadsheetSheets = await helper.CreateDataSheets();
                }
                else
                {
                    var helper = new RecipeComparePreviewHelper(viewModel, shared);
                    spreadsheetSheets = await helper.CreateDataSheets();
                }
            }
            else if (((NorrorelEnum)configuration.ConfigurationComposedType).Name ==
                     BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption.Name)
            {
                SharedRecipeConsumption shared = new()
                {
                    Layout = layout,
                    Configuration = configuration
                };
                // Prices are shown only when the composed type matches, the view model shows
                // prices, and the user holds the recipe show-prices function permission.
                var showPrices = configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption.Name &&
                    viewModel.ShowPrices && ClientContext.Permissions.HasFunctionPermission(BestmixFunctionPermission
                    .RecipeFunction_ShowPrices, false);
                var helper = new RecipeConsumptionReportPreviewHelper(viewModel, shared, showPrices);
                spreadsheetSheets = await helper.CreateDataSheets();
            }
            else if (((NorrorelEnum)configuration.ConfigurationComposedType).Name ==
                     BestmixConfigurationComposedType.ListReportRecipePrices.Name)
            {
                // A perf settings view model whose shared state is already a multiblend prices
                // report reuses that state's helper instead of building a new one.
                if (viewModel is ConfigurationSettingsPerfViewModel { SharedState: SharedMultiblendPricesReport shared1 })
                {
                    spreadsheetSheets = await shared1.PricesReportHelper.CreateDataSheets();
                }
                else
                {
                    SharedRecipePrices shared = new()
                    {
                        Layout = layout,
                        Configuration = configuration
                    };
                    var helper = new RecipePricesPreviewHelper(viewModel, shared);
                    spreadsheetSheets = await helper.CreateDataSheets();
                }
            }
            else if (((NorrorelEnum)configuration.ConfigurationComposedType).Name ==
                     BestmixConfigurationComposedType.ListReportProductPrices.Name)
            {
                SharedProductPrices shared = new()
                {
                    Layout = layout,
                    Configuration = configuration
                };
                var helper = new ProductPricesPreviewHelper(viewModel, shared);
                spreadsheetSheets = await helper.CreateDataSheets();
            }
            else if (((NorrorelEnum)configuration.ConfigurationComposedType).Name ==
                     BestmixConfigurationComposedType.ListReportForecastListCompare.Name)
            {
                SharedForecastListCompare shared = new()
                {
                    Layout = layout,
                    Configuration = configuration
                };
                var helper = new ForecastListComparePreviewHelper(viewModel, shared);
                spreadsheetSheets = await helper.CreateDataSheets();
            }
            else if (configuration.ConfigurationComposedTypeName ==
                     BestmixConfigurationComposedType.ListReportIngredientDeclaration.Name)
            {
                SharedIngredientDeclaration shared = new()
                {
                    Layout = layout,
                    Configuration = configuration
                };
                var helper = new IngredientDeclarationPreviewHelper(viewModel, shared);
                spreadsheetSheets = await helper.CreateDataSheets();
            }
            else if (configuration.ConfigurationComposedTypeName ==
                     BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims.Name)
            {
                SharedIngredientAllergensAndClaims shared = new()
                {
                    Layout = layout,
                    Configuration = configuration
                };
                var helper = new IngredientAllergensAndClaimsPreviewHelper(viewModel, shared);
                spreadsheetSheets = await helper.CreateDataSheets();
            }
            else if (configuration.ConfigurationComposedTypeName ==
                     BestmixConfigurationComposedType.LotAnalysis.Name)
            {
                SharedLotAnalysis shared = new()
                {
                    Layout = layout,
                    Configuration = configuration
                };
                var helper = new LotAnalysisPreviewHelper(viewModel, shared);
                spreadsheetSheets = await helper.CreateDataSheets();
            }
            else
            {
                // Any other type is supported only from a wizard finisher whose shared state is a
                // multiblend consumption report or a production order project composition.
                // Everything else throws NotImplementedException.
                if (viewModel is WizardIntermediateFinisherViewModel reportingViewModel)
                {
                    var shared = reportingViewModel.GetReportSharedState();

                    if (shared is SharedMultiblendConsumptionReport sharedMLConsumption)
                    {
                        spreadsheetSheets = await sharedMLConsumption.ConsumptionReportHelper.CreateDataSheets(sharedMLConsumption);
                    }
                    else if (shared is SharedPOProject_ML_Composition sharedMLComposition)
                    {
                        var helper = new ProductionOrderProjectPreviewHelper(viewModel, sharedMLComposition);
                        spreadsheetSheets = await helper.CreateDataSheets();
                    }
                    else
                    {
                        throw new NotImplementedException(
                            $"Export list report {((NorrorelEnum)configuration.ConfigurationComposedType).Name} is not implemented yet");
                    }
                }
                else
                {
                    throw new NotImplementedException(
                        $"Export list report {((NorrorelEnum)configuration.ConfigurationComposedType).Name} is not implemented yet");
                }
            }

            // The in-use check runs after the sheets are built, so a warning returns without
            // writing the file.
            if (FileHelper.IsFileInUse(exportFileName))
            {
                return FrontendTaskResult.Warning(null,
                    BestmixToken.ErrMsg_CannotSaveReportBecauseIsOpen);
            }

            // The helper gets the view model's UI thread invoker together with the control created
            // above.
            SpreadSheetHelper spreadsheetHelper = new(spreadsheetControl, viewModel.UiThreadInvoker);
            spreadsheetHelper.ExportSpreadSheetReport(layout, spreadsheetSheets, exportFileName);

            return FrontendTaskResult.Success();
        }

        /// <summary>
        /// Removes the ids whose list objects lack read permission. Does nothing when the
        /// collection has no ids or no list objects.
        /// </summary>
        public static void RemoveEntitiesNoReadPermission(EntityIdBlobCollection collection)
        {
            if (collection.EntityIds.Any() && collection.ListObjects != null)
            {
                var noPermission = collection.ListObjects.Where(x => x.HasReadPermission == false).Select(x => x.Id).ToList();
                if (noPermission.Any())
                {
                    EntityIdBlobCollectionHelper.RemoveIdsFromEntityIdBlobCollection(collection, noPermission);
                }
            }
        }

        /// <summary>
        /// Replaces ObjectCollection2's ids with those returned for the ingredient nutrient
        /// selection table and the configured animal type. Without a table id, the collection is
        /// left unchanged. A null response gives an empty list, which leaves the collection empty.
        /// </summary>
        private static async Task FillObjectCollectionWithNutrientsIds(Configuration configuration)
        {
            int? nutrientSelectionId = configuration?.Settings?.NutrientSelectionTableForIngredientId;
            if (nutrientSelectionId.HasValue)
            {
                configuration!.Selections.ObjectCollection2.EntityIds.Clear();
                GetNutrientSelectionArg getNutrientSelectionArg =
                    new GetNutrientSelectionArg(nutrientSelectionId, configuration.Settings.AnimalTypeId);
                var arg = new FunctionArgument().WithJsonObject(getNutrientSelectionArg);
                var response = await ApiClient.ExecuteFunction(ApiFunction
                        .NutrientSelectionTableGetNutrientSelection, new NutrientSelectionTable(),
                    arg);
                var selectedIngredientIds = response.Result.Json.FromJson<List<int>>() ?? new List<int>();
                configuration.Selections.ObjectCollection2.EntityIds.AddRange(selectedIngredientIds);
            }
        }

        /// <summary>
        /// Same pattern for the allergen selection table: ObjectCollection2 is cleared and refilled
        /// with the returned ids, and left unchanged when no table id is set.
        /// </summary>
        private static async Task FillObjectCollectionWithAllergensIds(Configuration configuration)
        {
            int? allergenSelectionId = configuration?.Settings?.AllergenSelectionTableId;
            if (allergenSelectionId.HasValue)
            {
                configuration!.Selections.ObjectCollection2.EntityIds.Clear();
                var arg = new FunctionArgument() { Int = allergenSelectionId.Value };
                var response = await ApiClient.ExecuteFunction(ApiFunction.GetAllergenSelection, new AllergenSelectionTable(),
                    arg);
                var selectedIngredientIds = response.Result.Json.FromJson<List<int>>();
                configuration.Selections.ObjectCollection2.EntityIds.AddRange(selectedIngredientIds);
            }
        }
        
        /// <summary>
        /// Same pattern for the claim selection table, but the returned ids fill ObjectCollection3
        /// instead of ObjectCollection2.
        /// </summary>
        private static async Task FillObjectCollectionWithClaimsIds(Configuration configuration)
        {
            int? claimSelectionId = configuration?.Settings?.ClaimSelectionTableId;
            if (claimSelectionId.HasValue)
            {
                configuration!.Selections.ObjectCollection3.EntityIds.Clear();
                var arg = new FunctionArgument() { Int = claimSelectionId.Value };
                var response = await ApiClient.ExecuteFunction(ApiFunction.GetClaimSelection, new ClaimSelectionTable(),
                    arg);
                var selectedClaimIds = response.Result.Json.FromJson<List<int>>();
                configuration.Selections.ObjectCollection3.EntityIds.AddRange(selectedClaimIds);
            }
        }
    }
}
