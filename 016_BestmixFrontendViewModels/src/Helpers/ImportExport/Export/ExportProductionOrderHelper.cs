/*
 * Runs a production order export through a shared function, writes each returned export to its
 * file, posts follow-up data updates for the production orders it contains, and reports the
 * outcome. Both public entry points call the shared function and cast its pass-through result to
 * an ExportResult. Each then hands ProcessExportResult the candidate orders and a lookup from
 * order id to shared state, and finally calls Log. ProcessExportResult builds the unit converters
 * once and, after each file is written, calls OnAfterProductionOrderExported for order numbers not
 * yet handled in this run; that method sends all its updates in one API call. Log then either
 * writes a log file and offers to open it, or shows a success dialog.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Helpers;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;

namespace Bestmix.Frontend.ViewModels.Helpers.ImportExport.Export
{
    public static class ExportProductionOrderHelper
    {
        /// <summary>
        /// Export entry point for a list of per-order shared states; the start time is taken in
        /// local time before the export runs and later names the log file and fills its header.
        /// </summary>
        public static async Task ExportProductionOrders(ViewModelBase ownerViewModel, Configuration exportConfiguration, List<ProductionOrderSharedState> sharedStates)
        {
            DateTime startTime = NorrorelDateTime.UtcNow.ToLocalTime();

            ExportResult exportResult;
            using (NorrorelTracker.StartRequest($"{nameof(ExportProductionOrderHelper)} {nameof(SharedFunction)}.{nameof(SharedFunction.ExportProductionOrders)}"))
            {
                var result = await ownerViewModel.ExecuteSharedFunction(SharedFunction.ExportProductionOrders, exportConfiguration,
                    new FunctionArgument { PassThroughObject = sharedStates });
                // The cast assumes the shared function returns an ExportResult as its pass-through
                // object; any other object throws InvalidCastException, and the null-forgiving
                // operator means a missing Result throws NullReferenceException.
                exportResult = (ExportResult)result.Result!.PassThroughObject;
            }

            // AsNoTracking query objects cannot be saved anymore in the DbContext
            // for updates of existing entities.
            // Since the POs are retrieved with AsNoTracking for performance reasons
            // they cannot be saved.
            // In this case a dictionary on ID are created after the export that are used
            // to perform ONLY this save operations.
            // No other operation (NOT CALC on LoD LEVEL, WFO etc.) have to be performed on the PO objects.
            // They are fully "frozen".

            using (NorrorelTracker.StartRequest($"{nameof(ExportProductionOrderHelper)} {nameof(ProcessExportResult)}"))
            {
                // Keyed by production order Id so the post-export step can find each order's own
                // shared state; the lookup lambda uses the indexer, so an id not in sharedStates
                // throws KeyNotFoundException.
                ConcurrentDictionary<int, IProcisionSharedState> sharedStateDict = sharedStates.ToConcurrentDictionary(x => x.ProductionOrder.Id, x => (IProcisionSharedState)x);
                // All passed-in orders are candidates; ProcessExportResult keeps only those whose
                // PO number appears in the written export data.
                List<ProductionOrder> productionOrdersToExport = sharedStates.Select(x => x.ProductionOrder).ToList();
                await ProcessExportResult(ownerViewModel, exportConfiguration, exportResult, productionOrdersToExport, x => sharedStateDict[x]);
                // Must run after ProcessExportResult, because that method appends file write
                // errors to exportResult.Log, which Log then counts and prints.
                await Log(ownerViewModel, BestmixToken.UiLabel_ExportProductionOrders, BestmixToken.UiLabel_ProductionOrdersAreSuccessfullyExported,
                    BestmixToken.UiLabel_ProductionOrdersAreNotSuccessfullyExported, "ExportProductionOrder", startTime, exportResult.Log,
                    BestmixToken.UiLabel_ExportLogHeader, exportConfiguration.Settings.ExportFile);
            }
        }

        /// <summary>
        /// Export entry point for a project, where one shared state covers every production order
        /// of the project.
        /// </summary>
        public static async Task ExportProductionOrders(ViewModelBase ownerViewModel, Domain.DomainObjects.Configuration exportConfiguration, ProductionOrderProjectSharedState sharedState)
        {
            DateTime startTime = NorrorelDateTime.UtcNow.ToLocalTime();

            ExportResult exportResult;
            using (NorrorelTracker.StartRequest($"{nameof(ImportExportProductionOrdersHelper)} {nameof(SharedFunction)}.{nameof(SharedFunction.ExportProductionOrdersForProject)}"))
            {
                var executeExportResult = await ownerViewModel.ExecuteSharedFunction(SharedFunction.ExportProductionOrdersForProject, exportConfiguration,
                    new FunctionArgument { PassThroughObject = sharedState });
                exportResult = (ExportResult)executeExportResult.Result!.PassThroughObject;
            }

            using (NorrorelTracker.StartRequest($"{nameof(ImportExportProductionOrdersHelper)} {nameof(ProcessExportResult)}"))
            {
                // The orders come from the entity ids of the configuration's first selection
                // collection, looked up in the project's ProductionOrdersById (a missing id
                // throws); the lookup lambda ignores the id because every order shares the project
                // state.
                await ProcessExportResult(ownerViewModel, exportConfiguration, exportResult,
                    exportConfiguration.Selections.ObjectCollection1.EntityIds.Select(x => sharedState.ProductionOrdersById[x]).ToList(),
                    _ => sharedState);

                await Log(ownerViewModel, BestmixToken.UiLabel_ExportProductionOrders, BestmixToken.UiLabel_ProductionOrdersAreSuccessfullyExported,
                    BestmixToken.UiLabel_ProductionOrdersAreNotSuccessfullyExported, "ExportProductionOrder", startTime, exportResult.Log,
                    BestmixToken.UiLabel_ExportLogHeader, exportConfiguration.Settings.ExportFile);
            }
        }

        /// <summary>
        /// Writes every export entry to disk and, for orders whose PO number appears for the first
        /// time in this run, performs the post-export updates; a failure in one entry is logged and
        /// the loop continues with the next.
        /// </summary>
        private static async Task ProcessExportResult(ViewModelBase ownerViewModel, Domain.DomainObjects.Configuration exportConfiguration, ExportResult exportResult, List<ProductionOrder> productionOrdersToExport,
            Func<int,IProcisionSharedState> getSharedStateByProductionOrderId)
        {
            // Resolved once and passed to every file write, so all files of one run use the same
            // data language code.
            string dataLanguageCode = await GetDataLanguageCode(ownerViewModel, exportConfiguration);

            BestmixSharedBusinessServices sharedBusinessServices = new BestmixSharedBusinessServices(ownerViewModel.SharedBusinessServices);
            // Both converters and the composition helper are built once per run and shared across
            // every post-export call below.
            UnitConverter unitConverter = await UnitConverterFactory.BuildUnitConverter(sharedBusinessServices);
            UnitConverterComposition unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(sharedBusinessServices);
            ProductionOrderCompositionHelper productionOrderCompositionHelper = new(unitConverter, unitConverterComposition);

            bool atLeastOnePOWasExported = false;
            // PO numbers already handled in this run, so each number triggers post-export updates
            // at most once. Example: entry A holds PO 5, entry B holds POs 5 and 7; A handles 5
            // and B handles only 7.
            HashSet<int> productionOrderNumbersInExportData = [];
            foreach (ImportExportWithFilePath export in exportResult.ExportData)
            {
                try
                {
                    // The file is written before any post-export update, so if writing throws, no
                    // updates are sent for that entry and only an error line is logged.
                    await ImportExportFileIOHelper.WriteToFile(exportConfiguration.DomainType, export.FilePath, export.ImportExport, export.ImportExport.ToJson(ImportExportSettings.ExportSettings), exportConfiguration.Settings.ExportFileLayout, dataLanguageCode, exportConfiguration.Settings, ownerViewModel.ClientContext.Session.Username);

                    if (export.ImportExport is Bestmix.ImportExport.Domain.DomainObjects.ImportExportProductionOrder importExport)
                    {
                        // A non-numeric PONumber throws FormatException here, after the file was
                        // already written; the catch below logs it and no updates are sent for
                        // that entry.
                        int poNumber = int.Parse(importExport.PONumber);

                        if (productionOrderNumbersInExportData.Add(poNumber))
                        {
                            // Matched by PO number, not by Id, so every candidate order sharing
                            // that number is included; the query is lazy and is enumerated inside
                            // OnAfterProductionOrderExported.
                            var savedPos = productionOrdersToExport.Where(po => po.PONumber == poNumber);
                            await OnAfterProductionOrderExported(ownerViewModel, exportConfiguration, unitConverter, unitConverterComposition, productionOrderCompositionHelper, savedPos, getSharedStateByProductionOrderId);
                        }
                    }
#pragma warning disable CS0618 // ImportExportProductionOrders is obsolete but still needed for stored delegates
                    else if (export.ImportExport is ImportExportProductionOrders importExportMultiple)
#pragma warning restore CS0618
                    {
                        // Numbers are parsed and de-duplicated within this entry; as above, a
                        // non-numeric value throws and lands in the catch.
                        HashSet<int> poNumbersInImportExport = importExportMultiple.ProductionOrders.Select(x => int.Parse(x.PONumber)).ToHashSet();
                        // HashSet.Add serves as the filter: it returns true only for numbers new
                        // to this run. ToList forces evaluation, so the shared set is updated
                        // before the count check.
                        var productionOrderNumbersAddedToExport = poNumbersInImportExport.Where(productionOrderNumbersInExportData.Add).ToList();
                        if (productionOrderNumbersAddedToExport.Count > 0)
                        {
                            var savedPos = productionOrdersToExport.Where(po => productionOrderNumbersAddedToExport.Contains(po.PONumber));
                            await OnAfterProductionOrderExported(ownerViewModel, exportConfiguration, unitConverter, unitConverterComposition, productionOrderCompositionHelper, savedPos, getSharedStateByProductionOrderId);
                        }
                    }

                    // Set only after the write and the post-export update both succeed; it decides
                    // the wording of later error lines.
                    atLeastOnePOWasExported = true;
                }
                catch (Exception ex)
                {
                    // Before any entry has succeeded, the plain export error text is used; after
                    // at least one success, the partial export error text. The log line is keyed
                    // by the entry's file path.
                    string errorTokenPrefix = atLeastOnePOWasExported ? BestmixToken.UILabel_PartialExportError.TokenTranslatedValue : BestmixToken.UILabel_ExportError.TokenTranslatedValue;
                    exportResult.Log.Add(new ImportExportLog
                    {
                        DomainTypeName = export.ImportExport.GetType().Name,
                        DomainKey = export.FilePath,
                        OverrideToken = new TokenWithParameters($"{errorTokenPrefix}: {ex.Message}")
                    });
                }
            }
        }

        /// <summary>
        /// Returns the relation code mapped to the working data set's data language when a
        /// cross-reference table is configured and that mapping has a non-empty code; in every
        /// other case it returns the data language's own code.
        /// </summary>
        private static async Task<string> GetDataLanguageCode(ViewModelBase viewModel, Domain.DomainObjects.Configuration configuration)
        {
            SharedImportExportHelper importExportSharedHelper = new SharedImportExportHelper(viewModel.SharedBusinessServices);
            WorkingDataSet wds = new(viewModel.SharedBusinessServices.Context);

            if (configuration.Settings.DataLanguageCrossReferenceTableId is not null)
            {
                var crossReferenceTables = await importExportSharedHelper.GetCrossReferenceTables(configuration.Settings);
                var crossReference = crossReferenceTables.GetValueForKey(configuration.Settings.DataLanguageCrossReferenceTableId.Value).RelationMappings.FirstOrDefault(x => x.EntityId == wds.DataLanguageId);
                // Comparing with true treats a missing mapping (null) the same as an empty code,
                // so both fall through to the default.
                if (crossReference?.RelationCode.IsNotNullOrEmpty() == true)
                {
                    return crossReference.RelationCode;
                }
            }

            return wds.DataLanguage.Code;
        }

        /// <summary>
        /// Any log entry, including entries produced by the shared function itself, is reported
        /// through a log file and the not-successful message; only an empty log shows the success
        /// dialog.
        /// </summary>
        private static async ValueTask Log(ViewModelBase ownerViewModel, NorrorelTranslateToken titleToken, NorrorelTranslateToken successfulToken,
            NorrorelTranslateToken notSuccessfulToken, string logFilePrefix, DateTime startTime, List<ImportExportLog> log, NorrorelTranslateToken headerToken,
            string importExportFilePath)
        {
            if (log.Count > 0)
            {
                // The file path is derived from the prefix and the run's start time, so each run
                // writes its own file.
                string filePath = LogFileHelper.GetLogFilePath(logFilePrefix, startTime);

                // Header parameters in order: start time in invariant culture, the user's full
                // name, the configured export file path, and the number of log entries.
                StringBuilder sb = new(headerToken.WithParams(startTime.ToString(CultureInfo.InvariantCulture), ownerViewModel.ClientContext.Session.UserFullname, importExportFilePath, log.Count.ToString()).TokenTranslatedValue);

                foreach (ImportExportLog exportImportLog in log)
                {
                    // Adds a "Type <key>: " prefix only when PrefixDomainKey is set, using the
                    // translated display name of the type and falling back to the raw type name.
                    string prefix = exportImportLog.PrefixDomainKey.IsNotNullOrEmpty()
                        ? (exportImportLog.PrefixDomainType?.DisplayToken.TokenTranslatedValue ?? exportImportLog.PrefixDomainTypeName) + " <" + exportImportLog.PrefixDomainKey + ">: "
                        : "";

                    // Without explicit parameters, the line reads "Type <DomainKey>: " followed by
                    // the token, filled with "SubType <SubDomainKey>" as its single parameter.
                    if (exportImportLog.Parameters.IsNullOrEmpty())
                    {
                        string domainType = exportImportLog.DomainType?.DisplayToken.TokenTranslatedValue ?? exportImportLog.DomainTypeName;
                        string subDomainType = exportImportLog.SubDomainType?.DisplayToken.TokenTranslatedValue ?? exportImportLog.SubDomainTypeName;
                        prefix += domainType + " <" + exportImportLog.DomainKey + ">: " +
                            exportImportLog.Token.WithParams(subDomainType + " <" + exportImportLog.SubDomainKey + ">").TokenTranslatedValue;
                    }
                    else
                    {
                        // Explicit parameters are spread into an array and fill the token
                        // unchanged.
                        prefix += exportImportLog.Token.WithParams([.. exportImportLog.Parameters]).TokenTranslatedValue;
                    }
                    sb.AppendLine(prefix);
                }

                await File.WriteAllTextAsync(filePath, sb.ToString());

                // ShowMessageBox returns a nullable bool; only an explicit Yes opens the log file.
                if (ownerViewModel.DialogProvider.ShowMessageBox(null, notSuccessfulToken.WithParams(log.Count.ToString(), filePath), titleToken, MsgBoxButton.YesNo, MsgBoxImage.Information) == true)
                {
                    NorrorelProcess.Start(filePath);
                }
            }
            else
            {
                ownerViewModel.DialogProvider.ShowHideableDialog(ownerViewModel, BestmixDomainType.ProductionOrder.TranslateToken, successfulToken, titleToken, MsgBoxButton.OK, MsgBoxImage.Information);
            }
        }

        /// <summary>
        /// Collects the data for one post-export update for the given orders: order ids to flag as
        /// exported, product lots to archive, exported lot quantities and, when archiving is
        /// enabled, values for the recalculation set. It then sends all of them together in a
        /// single API call.
        /// </summary>
        private static async Task OnAfterProductionOrderExported(ViewModelBase ownerViewModel, Domain.DomainObjects.Configuration exportConfiguration, UnitConverter unitConverter, UnitConverterComposition unitConverterComposition, ProductionOrderCompositionHelper productionOrderCompositionHelper,
            IEnumerable<ProductionOrder> productionOrdersInExportData, Func<int,IProcisionSharedState> getSharedStateByProductionOrderId)
        {
            HashSet<int> productionOrderIdsToMarkAsExported = [];
            HashSet<int> lotIdsToArchive = [];
            List<LotExportedQuantityValue> lotExportedBaseQuantities = [];

            foreach (ProductionOrder productionOrder in productionOrdersInExportData)
            {
                if (!productionOrder.IsExported)
                {
                    // only records that are NOT yet marked exported will be marked exported
                    productionOrderIdsToMarkAsExported.Add(productionOrder.Id);
                }

                // The lookup delegate comes from the caller, so it throws if it has no shared
                // state for this order id.
                IProcisionSharedState sharedState = getSharedStateByProductionOrderId(productionOrder.Id);
                // Only lots of produced products with nothing left in stock are archived. Other
                // lots stay active even when they are empty; an unlimited lot is never empty.
                lotIdsToArchive.AddRange(productionOrder.ProductionOrderLotComposition.Select(x => sharedState.LotsById[x.Id])
                                                        .Where(x => x.IsProduct && x.AvailableQuantity == 0)
                                                        .Select(x => x.Id));

                // The product comes from the shared state when present, otherwise from the domain
                // object cache.
                if (!sharedState.ProductsById.TryGetValue(productionOrder.ProductId, out var linkedProduct))
                {
                    linkedProduct = await ownerViewModel.SharedBusinessServices.DomainObjectCache.Cache<Product>(productionOrder.ProductId);
                }

                ProductionOrderLotCompositionRowCollection lots = GetCompositionLotRows(ownerViewModel, unitConverter, unitConverterComposition, productionOrder, sharedState, linkedProduct);

                // Orders already flagged as exported add no lot quantities, so exporting them
                // again does not report their allocations a second time.
                if (!productionOrder.IsExported)
                {
                    // only add if wasn't exported yet
                    lotExportedBaseQuantities.AddRange(lots.Select(x =>
                        new LotExportedQuantityValue(x.Id, productionOrderCompositionHelper.ConvertFromVisual(x.AllocatedQuantity, x.ConstraintTypeName))));
                }
            }

            HashSet<int> productionOrderIdsToRecalculate = [];

            // if PO archiving settings enabled, we have to add the production order ids of the exported production orders here to make them no longer calculated
            if (exportConfiguration.Settings.ArchiveExportedProductionOrders)
            {
                // The list objects for this batch's order ids are fetched from the
                // ListObjectCache, and their PONumber values fill the set.
                HashSet<int> productionOrderIdsWithinExport = productionOrdersInExportData.Select(x => x.Id).ToHashSet();
                List<ListProductionOrder> productionOrdersToRecalculate = ownerViewModel.SharedBusinessServices.ListObjectCache.Get<ListProductionOrder>(productionOrderIdsWithinExport);
                productionOrderIdsToRecalculate.AddRange(productionOrdersToRecalculate.Select(x => x.PONumber));
            }

            // The argument is built and sent even when all four collections are empty.
            var parameter = new ProductionOrderPostExportDataUpdateArg(lotExportedBaseQuantities, productionOrderIdsToMarkAsExported, productionOrderIdsToRecalculate, lotIdsToArchive);

            // A fresh, empty ProductionOrder is passed as the domain object; the data to apply
            // travels only in the argument.
            await ownerViewModel.ExecuteFunction(ApiFunction.ProductionOrderPostExportDataUpdate,
                new ProductionOrder(), parameter);
        }

        /// <summary>
        /// Builds the visible lot composition rows for an order, first creating a material
        /// constraint helper for the main level from the order and the shared state's related data.
        /// It then passes the user's permissions, the order's composition, constraints,
        /// optimization infos, the shared lots, the product's added cost and the order's approval
        /// state to BuildLotComposition.
        /// </summary>
        private static ProductionOrderLotCompositionRowCollection GetCompositionLotRows(ViewModelBase viewModel, UnitConverter unitConverter, UnitConverterComposition unitConverterComposition, ProductionOrder productionOrder,
            IProcisionSharedState sharedState, Product linkedProduct)
        {
            ProductionOrderMaterialConstraintHelper constraintHelper =
                new ProductionOrderCompositionHelper(unitConverter, unitConverterComposition).CreateMaterialConstraintHelperForMainLevel(productionOrder, sharedState.ProductionOrdersRelatedData);

            return ProductionOrderCompositionHelper.BuildLotComposition(viewModel.SharedBusinessServices.Context.Permissions, productionOrder.ProductionOrderLotComposition,
                productionOrder.ProductionOrderLotConstraints, productionOrder.ProductionOrderOptimizationInfos, sharedState.LotsById,
                constraintHelper, linkedProduct.VisualAddedCost, productionOrder.IsApproved);
        }
    }
}
