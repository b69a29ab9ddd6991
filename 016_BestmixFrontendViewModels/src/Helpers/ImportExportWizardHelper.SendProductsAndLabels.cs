/*
 * Sends products and their labels after multiblend post-processing, then shows the user one
 * combined result message. The public method cleans up the given product communications, reloads
 * them, and loads the communication routes they use. It then runs the already-sent handling,
 * product sending, label sending and marking as sent, in that order. These steps share one log
 * list and one set of product communication ids to be marked as sent. Label sending runs a Bestmix
 * Connect API call and a local label helper at the same time. The chunked product sender merges
 * server export results per communication route, writes or appends each export file locally, and
 * removes a route's ids from the sent set when its file output fails.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Bestmix.Business.Helpers.Labeling;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.FunctionArguments.ProductCommunications;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers.AppendHelpers.Factories;
using Bestmix.ImportExport.Domain.Helpers;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Jaldatia.Launcher.Shared;
using System.Collections.Concurrent;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public partial class ImportExportWizardHelper
    {
        public async Task SendProductsAndLabelsMultiblendPostProcessing(List<ProductsDataDTO> productsDataDTOs, bool shouldCleanUpProductCommunications = true)
        {
            // Local start time of the whole operation; CreateResult receives it for the result
            // message.
            var startTime = NorrorelDateTime.UtcNow.ToLocalTime();

            var log = new List<ImportExportLog>();

            var exportFiles = "";

            var productCommunicationIdsToBeMarkedAsSent = new HashSet<int>();

            // Ids keep the DTO order and any duplicates. The same list drives both the cleanup
            // call and the batch fetch.
            var productCommunicationIds = productsDataDTOs
                .Select(x => x.ProductCommunicationId)
                .ToList();

            // Cleanup runs before the fetch below, so the fetched communications show whatever
            // state the cleanup leaves. When the flag is false, they are fetched unchanged.
            if (shouldCleanUpProductCommunications)
            {
                await ApiClient.ExecuteFunction(
                    ApiFunction.CleanUpProductCommunications,
                    new ProductCommunication(),
                    new FunctionArgument().WithIntList(productCommunicationIds)
                );
            }
            var result = await ApiClient.ExecuteFunction(
                NorrorelApiFunction.BatchGetByIds,
                new ProductCommunication(),
                new FunctionArgument().WithIntList(productCommunicationIds)
            );

            // These fetched communications, not the DTOs, feed label sending and the final marking
            // as sent.
            var productCommunications = result.Result.Json.FromJson<List<ProductCommunication>>();


            // Keeps only routes whose id is named by at least one DTO and whose file layout is not
            // PublicAPI. ToDictionary throws if the list returns two routes with the same id.
            var communicationRoutesById = (await ApiClient.GetListObjects<ListCommunicationRoute>())
                .Where(c =>
                    c.FileLayoutName != BestmixImportExportFileLayoutType.PublicAPI.Name &&
                    productsDataDTOs.Select(a => a.CommunicationRouteId).Contains(c.Id)
                    )
                .ToDictionary(x => x.Id);

            // Runs before any sending and fills the same id set and log that the later steps
            // extend.
            ProcessProductsAlreadySentToBestmixConnect(productsDataDTOs, productCommunicationIdsToBeMarkedAsSent, log, communicationRoutesById);

            await SendProductsAfterMultiblendPostProcessing(productsDataDTOs, communicationRoutesById, log, exportFiles, productCommunicationIdsToBeMarkedAsSent);

            // Label sending gets the fetched communications rather than the DTOs, and adds to the
            // same log and id set.
            var sendLabelsSuccess = await SendLabels(productCommunications, log, exportFiles, productCommunicationIdsToBeMarkedAsSent);

            // Runs last, so it sees every id added by the earlier steps.
            await SetProductCommunicationsAsSent(productCommunications, productCommunicationIdsToBeMarkedAsSent);

            // Any log entry from any step makes the outcome unsuccessful. For example, zero
            // entries and a true label result give success, while one entry gives failure even if
            // labels succeeded.
            var success = !log.Any() && sendLabelsSuccess;

            var result1 = CreateResult(
                BestmixToken.UILabel_SendProducts,
                BestmixToken.UiLabel_ProductsAreSuccessfullySent,
                BestmixToken.UiLabel_ProductsAreNotSuccessfullySent,
                BestmixToken.UiLabel_ProductsAreSuccesfullySentWithComments,
                nameof(SendProducts),
                startTime,
                log,
                BestmixToken.UiLabel_ExportLogHeader,
                exportFiles,
                success
            );

            ShowMessage(_ownerViewModel, result1);
        }

        /// <summary>
        /// Sends labels through two paths at once. Its return value comes only from the Bestmix
        /// Connect result.
        /// </summary>
        private async Task<bool> SendLabels(
            List<ProductCommunication> productCommunications,
            List<ImportExportLog> log,
            string exportFiles,
            HashSet<int> productCommunicationIdsToBeMarkedAsSent)
        {
            var helper = new SendLabelsHelper(ClientContext, ApiClient);

            // Splits the communications into a Bestmix Connect group and a group handled by the
            // local helper.
            var (bestmixConnectProductCommunications, modernProductCommunications) =
                helper.GetPartitionedProductCommunications(productCommunications);

            // The task is started but not awaited here, so it runs at the same time as the Connect
            // call below.
            var sendLabelsTask = helper.SendLabels(
                    modernProductCommunications.ToList(),
                    log,
                    exportFiles,
                    productCommunicationIdsToBeMarkedAsSent,
                    new ReportCreatePrintExportHelper()
                );

            // Send labels to Bestmix Connect
            var sendLabelsToBestmixConnectTask = ApiClient.ExecuteFunction(
                ApiFunction.SendLabelsToBestmixConnect,
                new ProductCommunication(),
                new FunctionArgument().WithIntList(bestmixConnectProductCommunications.Select(x => x.Id))
            );

            // Waits for both paths. If either one throws, awaiting WhenAll rethrows, and nothing
            // below runs.
            await Task.WhenAll([sendLabelsTask, sendLabelsToBestmixConnectTask]);

            // Reading Result does not block here, because WhenAll has already completed.
            var result = sendLabelsToBestmixConnectTask.Result.Result.Json.FromJson<SendLabelsToBestmixConnectResult>();

            // The Connect ids and logs are added only after both tasks finish, so these lines do
            // not write to the shared collections while the helper task runs.
            productCommunicationIdsToBeMarkedAsSent.AddRange(result.ProductCommunicationIdsToBeMarkedAsSent);
            log.AddRange(result.Logs);

            return result.Success;
        }


        /// <summary>
        /// Sends products to the server in chunks, merges the returned export results per
        /// communication route, and writes the export files locally. It returns whether every
        /// merged route result succeeded, plus each product's SentOn time.
        /// </summary>
        private async Task<(bool success, Dictionary<int, DateTime> sentOnDict)> SendProducts(
            List<ProductCommunication> productCommunications,
            IList<ListCommunicationRoute> communicationRoutes,
            List<ImportExportLog> log,
            string exportFiles,
            HashSet<int> productCommunicationIdsToBeMarkedAsSent,
            List<Domain.DomainObjects.Formulas.Product> initializedProducts)
        {
            // Holds one merged result per route, so files for a route that arrive over several
            // chunks are written together.
            var exportResultsByCommRouteId = new Dictionary<int, ExportProductResult>();

            // Each chunk of at most SendProductChunkSize communications is one server call. The
            // calls run one after another.
            foreach (var productCommunicationsChunk in productCommunications.ChunkList(SendProductChunkSize))
            {

                // Every call gets the full initializedProducts list and the current local time,
                // with only the communications varying per chunk.
                var result = (await ApiClient.ExecuteFunction(
                    ApiFunction.SendProducts,
                    new ProductCommunication(),
                    new FunctionArgument()
                       .WithJsonObject(new SendProductsArg(productCommunicationsChunk, initializedProducts,DateTime.Now))
                       .WithBool(true)
                ));


                // The result must be deserialized with ImportExportSettings.EntitySettings so the
                // export data comes back in its concrete forms.
                var sendResult = result.Result.Json.FromJson<SendProductsResult>(ImportExportSettings.EntitySettings);

                foreach (var exportProductResult in sendResult.ExportResults)
                {
                    // Example: chunk one returns route 5 with file A holding 3 products. Chunk two
                    // returns route 5 with file A holding 2 products and a new file B. After
                    // merging, route 5 has file A with 5 products, and file B is added.
                    var existingExportResult = exportResultsByCommRouteId.GetValueForKey(exportProductResult.CommunicationRouteId);
                    if (existingExportResult is not null)
                    {
                        existingExportResult.Log.AddRange(exportProductResult.Log);

                        foreach (var exportingFile in exportProductResult.ExportData)
                        {
                            // Files are matched by exact FilePath only. The cast below assumes
                            // both entries carry ImportExportProducts.
                            var exisitingExportFiles = existingExportResult.ExportData
                                .FirstOrDefault(x =>
                                    x.FilePath == exportingFile.FilePath);

                            if (exisitingExportFiles is not null)
                            {
                                ((ImportExportProducts)exisitingExportFiles.ImportExport).Products
                                    .AddRange(((ImportExportProducts)exportingFile.ImportExport).Products);
                            }
                            else
                            {
                                existingExportResult.ExportData.Add(exportingFile);
                            }
                        }

                        // A route stays successful only if every chunk reported success for it.
                        existingExportResult.Success = existingExportResult.Success && exportProductResult.Success;
                    }
                    else
                    {
                        // The first result seen for a route becomes the merge target for later
                        // chunks.
                        exportResultsByCommRouteId[exportProductResult.CommunicationRouteId] = exportProductResult;
                    }
                }
                // Ids are added per chunk. A file failure below can remove them again.
                productCommunicationIdsToBeMarkedAsSent.AddRange(sendResult.ProductCommunicationIds);
            }

            foreach (var exportResult in exportResultsByCommRouteId.Values)
            {
                var communicationRoute = communicationRoutes.FirstOrDefault(x => x.Id == exportResult.CommunicationRouteId);

                // Results for routes missing from the given list are skipped: no file output and
                // no log forwarding.
                if (communicationRoute is null)
                    continue;

                // Label routes produce no product files here.
                if (communicationRoute.DomainSubTypeName == BestmixCommunicationRouteType.Labels.Name)
                    continue;



                // Set when any file for this route fails. The route's export path is then added to
                // exportFiles.
                var error = false;

                // Looked up once per route and used for every file of that route.
                var dataLanguageCode = await GetDataLanguageCode(
                    communicationRoute.DataLanguage,
                    communicationRoute.LanguageCrossReferenceTableId
                );

                foreach (var exportProducts in exportResult.ExportData)
                {
                    var exportProductsTypeName = exportProducts.ImportExport as ImportExportProducts;

                    // Product validity dates are changed to local time in place before they are
                    // written.
                    foreach (var product in exportProductsTypeName.Products)
                    {
                        product.ValidFrom = ToLocalTime(product.ValidFrom);
                        product.ValidTill = ToLocalTime(product.ValidTill);
                    }

                    // Append is used only if the route asks for it and the file already exists.
                    // Otherwise the file is written in full below.
                    if (communicationRoute.FileActionName == BestmixFileActionType.Append.Name &&
                        File.Exists(exportProducts.FilePath))
                    {
                        try
                        {
                            var config = new ConfigurationSettings
                            {
                                ImportExportDelimiter = communicationRoute.DelimiterName,
                                ImportExportDecimalSign = communicationRoute.DecimalSignName,
                                ImportExportThousandSeparator = communicationRoute.ThousandSeparatorName,
                                NumberOfDecimals = communicationRoute.NumberOfDecimals,
                                DataLanguageCrossReferenceTableId = communicationRoute.LanguageCrossReferenceTableId
                            };

                            // The layout-specific append helper is picked from the route's file
                            // layout name.
                            var helper = new AppendHelperFactory()
                                .Get(
                                    BestmixImportExportFileLayoutType.GetByName(communicationRoute.FileLayoutName));

                            await helper.AppendAsync(
                                exportProducts.FilePath,
                                exportProductsTypeName,
                                dataLanguageCode,
                                config);
                            // A successful append skips the full write for this file.
                            continue;
                        }
                        catch (Exception e)
                        {
                            error = true;
                            // Add to import export Log
                            log.Add(new ImportExportLog
                            {
                                DomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                                DomainKey = communicationRoute.Code,
                                OverrideToken = new TokenWithParameters(
                                    $"{BestmixToken.UILabel_ExportError.TokenTranslatedValue}: {e}")
                            });
                            // On failure, every communication of this route is removed from the
                            // sent set, even when only one of its files failed.
                            var failedPrdComIds = productCommunications
                                .Where(x => x.CommunicationRouteId == communicationRoute.Id)
                                .Select(x => x.Id);

                            productCommunicationIdsToBeMarkedAsSent.RemoveWhere(x => failedPrdComIds.Contains(x));
                            continue;
                        }
                    }

                    // This full write is used for non-append routes and for append routes whose
                    // file does not exist yet.
                    try
                    {
                        await ImportExportFileIOHelper.WriteToFile(
                            BestmixDomainType.Product,
                            exportProducts.FilePath,
                            exportProductsTypeName,
                            ToExportJson(exportProductsTypeName),
                            BestmixImportExportFileLayoutType.GetByName(communicationRoute.FileLayoutName),
                            dataLanguageCode,
                            new ConfigurationSettings
                            {
                                ImportExportDelimiter = communicationRoute.DelimiterName,
                                ImportExportDecimalSign = communicationRoute.DecimalSignName,
                                ImportExportThousandSeparator = communicationRoute.ThousandSeparatorName,
                                NumberOfDecimals = communicationRoute.NumberOfDecimals,
                                DataLanguageCrossReferenceTableId = communicationRoute.LanguageCrossReferenceTableId
                            },
                            _ownerViewModel.ClientContext.Session.Username
                        );
                    }
                    catch (Exception e)
                    {
                        // Same handling as a failed append: log the exception text and remove this
                        // route's communication ids from the sent set.
                        error = true;
                        // Add to import export Log
                        log.Add(new ImportExportLog()
                        {
                            DomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                            DomainKey = communicationRoute.Code,
                            OverrideToken = new TokenWithParameters(
                                $"{BestmixToken.UILabel_ExportError.TokenTranslatedValue}: {e}")
                        });
                        var failedPrdComIds = productCommunications
                            .Where(x => x.CommunicationRouteId == communicationRoute.Id)
                            .Select(x => x.Id);

                        productCommunicationIdsToBeMarkedAsSent.RemoveWhere(x => failedPrdComIds.Contains(x));
                    }
                }

                // Server-side log entries get this route's code and type as a prefix before
                // joining the shared log.
                if (exportResult.Log != null!)
                    foreach (var l in exportResult.Log)
                    {
                        l.PrefixDomainKey = communicationRoute.Code;
                        l.PrefixDomainTypeName = BestmixDomainType.CommunicationRoute.Name;
                        log.Add(l);
                    }

                // Failed route paths are joined with " - ", for example "p1 - p2".
                if (error)
                {
                    if (exportFiles.IsNotNullOrEmpty())
                    {
                        exportFiles += " - ";
                    }

                    exportFiles += communicationRoute.ExportFilePath;
                }
            }

            // Collects every product with a SentOn value across all routes, keyed by ProductId.
            // When a product appears more than once, the first value in enumeration order wins.
            var sentOnDict = exportResultsByCommRouteId.Values
                .SelectMany(x => x.ExportData)
                .Select(x => x.ImportExport as ImportExportProducts)
                .Where(x => x is not null)
                .SelectMany(x => x.Products)
                .Where(x => x.SentOn is not null)
                .GroupBy(x => x.ProductId)
                .ToDictionary(
                    g => g.Key,
                    g => g.First().SentOn!.Value);

            // TrueForAll returns true when there are no merged results, so zero exports count as
            // success.
            return (exportResultsByCommRouteId.Values.ToList().TrueForAll(x => x.Success), sentOnDict);
        }
    }
}
