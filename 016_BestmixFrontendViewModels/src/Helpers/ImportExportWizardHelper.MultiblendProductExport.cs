/*
 * Groups product data from multiblend post-processing into batches, one per communication route
 * and export file path. Each batch is validated, then appended to or written to its file. The ids
 * of communications that went out are gathered in a caller-supplied set, which a chunked API call
 * can mark as sent. The shared log list and id set are changed in place. Bestmix Connect entries
 * go through a separate step that copies their logs and takes them out of the data list.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.FunctionArguments.ProductCommunications;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.AppendHelpers.Factories;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.ImportExport.Domain.ImportExportData;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Helpers;

public partial class ImportExportWizardHelper
{
/// <summary>
/// HashSet&lt;string&gt; uses the default case-sensitive comparer, so a lookup matches only when
/// the case is exactly the same.
/// </summary>
private static HashSet<string> LotFieldWhitelist = new()
{
    "Field_Code",
    "Field_Description",
    "Field_ExtendedDescription",
    "Field_Site",
    "Field_StorageBin",
    "Field_StorageLocation",
    "UiLabel_Materials"
};

private static HashSet<string> POFieldWhitelist = new()
{
    "Field_Code",
    "Field_Description",
    "Field_ExtendedDescription",
    "Field_ProductCode",
    "Field_ProductDescription",
    "Field_ProductSite",
    "Field_InternalReference"
};

/// <summary>
/// Holds one export batch. It collects the products of several data entries that share a route and
/// a file path, plus the ids to mark as sent if that batch is written without error.
/// </summary>
private class SendProductDTO
{
    public int CommunicationRouteId { get; set; }
    public string ExportFilePath { get; set; }
    public ImportExportProducts Products { get; set; }
    public List<int> ProductCommunicationIds { get; set; } = new();
}

private async Task SendProductsAfterMultiblendPostProcessing(List<ProductsDataDTO> productsDataDTOs, Dictionary<int, ListCommunicationRoute> communicationRoutes, List<ImportExportLog> log, string exportFiles, HashSet<int> productCommunicationIdsToBeMarkedAsSent)
{
    var productsToSend = new List<SendProductDTO>();
    foreach (var productsDataDTO in productsDataDTOs)
    {
        // Entries whose route is not in the dictionary, and entries on Labels routes, are skipped
        // entirely. Their ids never join a batch, so this method never marks them as sent.
        if (communicationRoutes.ContainsKey(productsDataDTO.CommunicationRouteId) && communicationRoutes.GetValueForKey(productsDataDTO.CommunicationRouteId).DomainSubTypeName != BestmixCommunicationRouteType.Labels.Name)
        {
            // Linear search for an existing batch. For example, entries (route 5, a.csv), (route
            // 5, a.csv) and (route 5, b.csv) produce two batches, the first holding two entries'
            // products.
            var sendProduct = productsToSend.FirstOrDefault(x =>
                x.CommunicationRouteId == productsDataDTO.CommunicationRouteId &&
                x.ExportFilePath == productsDataDTO.ExportFilePath);
            if (sendProduct == null)
            {
                sendProduct = new SendProductDTO
                {
                    ExportFilePath = productsDataDTO.ExportFilePath,
                    CommunicationRouteId = productsDataDTO.CommunicationRouteId,
                    Products = new ImportExportProducts()
                };
                productsToSend.Add(sendProduct);
            }

            sendProduct.ProductCommunicationIds.Add(productsDataDTO.ProductCommunicationId);
            var data = productsDataDTO.ProductData.FromJson<ImportExportProducts>(ImportExportSettings.EntitySettings);
            // Each entry overwrites the batch's data language, so the last entry added decides it.
            sendProduct.Products.DataLanguage = data.DataLanguage;
            // A freshly created ImportExportProducts may have no product list, so one is created
            // before AddRange.
            sendProduct.Products.Products ??= [];
            sendProduct.Products.Products.AddRange(data.Products);
        }
    }

    foreach (var sendProduct in productsToSend)
    {
        var communicationRoute = communicationRoutes.GetValueForKey(sendProduct.CommunicationRouteId);
        if (communicationRoute != null)
        {
            string dataLanguageCode = await GetDataLanguageCode(communicationRoute.DataLanguage, communicationRoute.LanguageCrossReferenceTableId);
            var communicationRoutePath = communicationRoute.ExportFilePath;
            // The route object in the dictionary is changed so that validation and writing both
            // use the batch's file path. The original path is saved so it can be restored after a
            // successful write.
            communicationRoute.ExportFilePath = sendProduct.ExportFilePath;
            // A validation error is logged with the route code and description, and the batch is
            // skipped. Its ids are not marked as sent.
            var (routeValidationError, code, description) = ValidateCommunicationRoute(communicationRoute);
            if (routeValidationError != null)
            {
                log.Add(new ImportExportLog
                {
                    DomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                    DomainKey = communicationRoute.Code,
                    OverrideToken = new TokenWithParameters($"{code}: {description} {routeValidationError.TokenTranslatedValue}")
                });
                continue;
            }

            // The JSON string is used only by the write branch; the append helper receives the
            // product objects directly.
            var exportString = sendProduct.Products.ToJson(ImportExportSettings.ExportSettings);
            var exportError = false;
            var configurationSettings = new ConfigurationSettings
            {
                ImportExportDelimiter = communicationRoute.DelimiterName,
                ImportExportDecimalSign = communicationRoute.DecimalSignName,
                ImportExportThousandSeparator = communicationRoute.ThousandSeparatorName,
                NumberOfDecimals = communicationRoute.NumberOfDecimals,
                DataLanguageCrossReferenceTableId = communicationRoute.LanguageCrossReferenceTableId
            };

            // Appending happens only when the file already exists. An Append route whose file is
            // missing falls through to a normal write, which creates the file.
            if (communicationRoute.FileActionName == BestmixFileActionType.Append.Name && File.Exists(communicationRoute.ExportFilePath))
            {
                try
                {
                    var appendHelperFactory = new AppendHelperFactory();
                    await appendHelperFactory.Get(BestmixImportExportFileLayoutType.GetByName(communicationRoute.FileLayoutName)).AppendAsync(
                        communicationRoute.ExportFilePath,
                        sendProduct.Products,
                        dataLanguageCode,
                        configurationSettings);
                }
                catch (Exception e)
                {
                    // The exception is logged with its full text rather than rethrown, so the
                    // remaining batches are still processed.
                    exportError = true;
                    log.Add(new ImportExportLog
                    {
                        DomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                        DomainKey = communicationRoute.Code,
                        OverrideToken = new TokenWithParameters($"{BestmixToken.UILabel_ExportError.TokenTranslatedValue}: {e}")
                    });
                }
            }
            else
            {
                try
                {
                    await ImportExportFileIOHelper.WriteToFile(
                        BestmixDomainType.Product,
                        communicationRoute.ExportFilePath,
                        null,
                        exportString,
                        BestmixImportExportFileLayoutType.GetByName(communicationRoute.FileLayoutName),
                        dataLanguageCode,
                        configurationSettings,
                        _ownerViewModel.ClientContext.Session.Username);
                }
                catch (Exception e)
                {
                    // Write failures are handled the same way as append failures: logged, flagged,
                    // and processing continues.
                    exportError = true;
                    log.Add(new ImportExportLog
                    {
                        DomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                        DomainKey = communicationRoute.Code,
                        OverrideToken = new TokenWithParameters($"{BestmixToken.UILabel_ExportError.TokenTranslatedValue}: {e}")
                    });
                }
            }

            if (exportError)
            {
                if (exportFiles.IsNotNullOrEmpty())
                {
                    exportFiles += " - ";
                }

                exportFiles += communicationRoute.ExportFilePath;
            }
            else
            {
                // Every id in the batch is recorded. The matching entry's status is set to Sent in
                // place, so the caller's list reflects the result. First always finds a match
                // because these ids were taken from this same list, which is not changed here.
                foreach (var productCommunicationId in sendProduct.ProductCommunicationIds)
                {
                    productCommunicationIdsToBeMarkedAsSent.Add(productCommunicationId);
                    productsDataDTOs.First(x => x.ProductCommunicationId == productCommunicationId).CommunicationStatusName = BestmixProductCommunicationStatus.Sent.Name;
                }
                communicationRoute.ExportFilePath = communicationRoutePath;
            }
        }
    }
}

/// <summary>
/// Wraps the queued job id and the optional main recipe id filter in an argument. It then runs the
/// post-processing data API function and deserializes the returned JSON into the result type.
/// </summary>
public async Task<GetProductsDataResult> GetProductsDataToSend(Guid queuedJobId, List<int>? mainRecipeIds = null)
{
    var arg = new GetProductsDataAfterMultiblendPostProcessingArg(queuedJobId, mainRecipeIds);
    return (await ApiClient.ExecuteFunction(ApiFunction.GetProductsDataAfterMultiblendPostProcessing, new ProductCommunication(), arg)).Result.Json.FromJson<GetProductsDataResult>();
}

/// <summary>
/// Sends the communications in chunks, one API call per chunk. Every call carries that chunk, the
/// whole set of ids to mark, the ids of all communications across every chunk, and the optional
/// sent-on dates. With a chunk size of 100, 250 communications give calls of 100, 100 and 50. An
/// empty list makes no calls.
/// </summary>
private async Task SetProductCommunicationsAsSent(List<ProductCommunication> productCommunications, HashSet<int> productCommunicationIdsToBeMarkedAsSent, Dictionary<int, DateTime> sentOnByProductId = null)
{
    foreach (var chunk in productCommunications.Chunk(SendProductChunkSize))
    {
        var arg = new SetProductCommunicationsAsSentArg(
            chunk.ToList(),
            productCommunicationIdsToBeMarkedAsSent,
            productCommunications.Select(x => x.Id).ToHashSet(),
            sentOnByProductId);

        await ApiClient.ExecuteFunction(ApiFunction.SetProductCommunicationsAsSent, new ProductCommunication(), arg);
    }
}

private static void ProcessProductsAlreadySentToBestmixConnect(List<ProductsDataDTO> productsDataDTOs, HashSet<int> productCommunicationIdsToBeMarkedAsSent, List<ImportExportLog> logs,
    Dictionary<int, ListCommunicationRoute> communicationRoutesDict)
{
    // ToList takes a snapshot because entries are removed from productsDataDTOs inside the loop.
    // Enumerating the Where query directly would fail once the list changes.
    foreach (var dto in productsDataDTOs.Where(x => x.IsForBestmixConnect).ToList())
    {
        if (dto.BestmixConnectLogs.Any())
        {
            // Each Bestmix Connect log is copied into the import-export log, prefixed with its
            // route code. When the route is not in the dictionary, the prefix key is null.
            logs.AddRange(dto.BestmixConnectLogs.Select(log => new ImportExportLog
            {
                PrefixDomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                PrefixDomainKey = communicationRoutesDict.GetValueOrDefault(dto.CommunicationRouteId)?.Code,
                DomainTypeName = log.DomainTypeName,
                DomainKey = log.DomainKey,
                OverrideMessage = log.OverrideMessage,
                OverrideToken = log.Token
            }));
        }
        else
        {
            // Only Connect entries that returned no logs are treated as sent.
            productCommunicationIdsToBeMarkedAsSent.Add(dto.ProductCommunicationId);
        }

        // After this loop, the caller's list holds only the entries that are not for Bestmix
        // Connect.
        productsDataDTOs.Remove(dto);
    }
}
}
