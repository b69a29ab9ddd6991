/*
 * Exports the labels attached to product communications, either as files (XML, PDF, TIFF, DOCX or
 * XLSX) at a path built from placeholders, or to Bestmix Connect through SendLabelClient.
 * GetPartitionedProductCommunications drops communications without label ids and splits the rest
 * on whether the route's label layout is a Bestmix Connect layout. Both send methods load the
 * labels in one batch API call and add an ImportExportLog entry for each failing label. They also
 * update a caller-owned set of communication ids to be marked as sent, and leave the marking
 * itself to the caller.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Reporting;
using Bestmix.Business.Helpers.Connect;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting.Helpers;
using Bestmix.Reporting.Labeling.Builders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Labeling
{
    public class SendLabelsHelper
    {
        private readonly INorrorelContext _context;
        private readonly ICanExecuteApiFunction _apiFunctionExecutor;

        private readonly ExportXmlLayoutHelper _xmlHelper;
        private readonly LabelRawDataHelper _labelHelper;

        public SendLabelsHelper(INorrorelContext context, ICanExecuteApiFunction apiFunctionExecutor)
        {
            _context = context;
            _apiFunctionExecutor = apiFunctionExecutor;
            // Both helpers are built once from the product-specification permission, and
            // _labelHelper also gets the application settings by key and the permissions.
            _xmlHelper = new ExportXmlLayoutHelper(_context.Permissions.IsProductSpecification());
            _labelHelper = new LabelRawDataHelper(_apiFunctionExecutor, _context.Permissions.IsProductSpecification(), new ApplicationSettings(_context).ApplicationSettingsByKey, _context.Permissions);
        }

        /// <summary>
        /// Only communications with at least one label id take part; the rest are split on whether
        /// the route's label layout name counts as a Bestmix Connect file layout.
        /// </summary>
        public (IEnumerable<ProductCommunication> xml, IEnumerable<ProductCommunication> pdf) GetPartitionedProductCommunications(List<ProductCommunication> productCommunications)
        {
            (List<ProductCommunication> xml, List<ProductCommunication> pdf) = productCommunications.Where(x => x.LabelIds.EntityIds.IsNotNullOrEmpty()).Partition(x => BestmixFileLayoutType.HasBestmixConnectFileLayout(x.CommunicationRoute.LabelLayoutName));

            return (xml, pdf);
        }

        /// <summary>
        /// Labels and their reconstructed definitions are loaded once for all communications up
        /// front, and each communication then picks its own labels out of that shared list by id.
        /// </summary>
        public async Task SendLabels(List<ProductCommunication> productCommunicationsWithLabels, List<ImportExportLog> logs, string exportFiles, HashSet<int> productCommunicationIdsToBeMarkedAsSent, IReportCreatePrintExportHelper reportCreatePrintExportHelper)
        {
            List<Label> allCreatedLabels = await GetAllCreatedLabels(productCommunicationsWithLabels);
            List<ResurrectedLabelDefinitionData> labelDefinitionData = await GetLabelDefinitionData(allCreatedLabels);

            foreach (ProductCommunication productCommunication in productCommunicationsWithLabels)
            {
                IEnumerable<Label> createdLabels = allCreatedLabels.Where(x => productCommunication.LabelIds.EntityIds.Contains(x.Id));

                // Communications whose route has no export label file path are skipped entirely,
                // and their id in the set is left as it was.
                if (productCommunication.CommunicationRoute.ExportLabelFilePath.IsNotNullOrEmpty())
                {
                    bool error = false;
                    foreach (Label label in createdLabels)
                    {
                        // Placeholders are resolved per label, so each label gets its own file
                        // name; the OS account name fills %WindowsUser% and the session's full
                        // name fills %Name%.
                        string labelFilePath = ApplyLabelPlaceHolders(productCommunication.CommunicationRoute.ExportLabelFilePath, label, productCommunication.Product, Environment.UserName, _context.Session.UserFullname);

                        // A failure on one label is logged and the loop moves on to the next
                        // label. Such failures include a missing definition, an unknown layout or
                        // a write error. A single bad label therefore does not stop the rest from
                        // being exported.
                        try
                        {
                            // GetLabelDefinition throws when no definition matches, and that lands
                            // in the catch below like any other export failure.
                            LabelDefinition definition = GetLabelDefinition(labelDefinitionData, label);

                            if (productCommunication.CommunicationRoute.LabelLayoutName == BestmixFileLayoutType.XML.Name)
                            {
                                string contentForLabelDefinition = _xmlHelper.CreateXmlContentForLabelDefinition(definition, null);
                                WriteXmlToFile(labelFilePath, contentForLabelDefinition, productCommunication.CommunicationRoute);
                            }
                            else if (productCommunication.CommunicationRoute.LabelLayoutName == BestmixFileLayoutType.PDF.Name)
                            {
                                reportCreatePrintExportHelper.ExportToPdf(definition, labelFilePath);
                            }
                            else if (productCommunication.CommunicationRoute.LabelLayoutName == BestmixFileLayoutType.TIFF.Name)
                            {
                                reportCreatePrintExportHelper.ExportToTiff(definition, labelFilePath);
                            }
                            else if (productCommunication.CommunicationRoute.LabelLayoutName == BestmixFileLayoutType.DOCX.Name)
                            {
                                reportCreatePrintExportHelper.ExportToDocx(definition, labelFilePath);
                            }
                            else if (productCommunication.CommunicationRoute.LabelLayoutName == BestmixFileLayoutType.XLSX.Name)
                            {
                                reportCreatePrintExportHelper.ExportToXlsx(definition, labelFilePath);
                            }
                            else
                            {
                                // Layout names other than the five handled above throw here and
                                // are logged through the catch, which marks the communication as
                                // failed.
                                throw new NotImplementedException("LabelLayoutName type: " + productCommunication.CommunicationRoute.LabelLayoutName + " is not supported yet.");
                            }
                        }
                        catch (Exception ex)
                        {
                            error = true;
                            AddErrorToLogs(logs, productCommunication, ex);
                        }
                    }

                    // One failing label fails the whole communication. Its route path is appended
                    // to exportFiles, with " - " between entries. For ProductsAndLabels routes the
                    // id is also removed from the set, undoing any earlier add. Other route types
                    // keep whatever state the set already had.
                    if (error)
                    {
                        if (exportFiles.IsNotNullOrEmpty())
                        {
                            exportFiles += " - ";
                        }

                        exportFiles += productCommunication.CommunicationRoute.ExportLabelFilePath;

                        if (productCommunication.CommunicationRoute.DomainSubTypeName == BestmixCommunicationRouteType.ProductsAndLabels.Name)
                        {
                            productCommunicationIdsToBeMarkedAsSent.Remove(productCommunication.Id);
                        }
                    }
                    else
                    {
                        // A communication with no matching labels never enters the loop, so error
                        // stays false and its id is still added.
                        productCommunicationIdsToBeMarkedAsSent.Add(productCommunication.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false as soon as the client reports an Exception status. The remaining labels
        /// and communications are then abandoned, and the set keeps only the changes made so far.
        /// Callers can pass labelsById to reuse labels they have already loaded.
        /// </summary>
        public async Task<bool> SendLabelsToBestmixConnect(List<ProductCommunication> productCommunicationsWithLabels, List<ImportExportLog> logs, HashSet<int> productCommunicationIdsToBeMarkedAsSent, Dictionary<int, Label> labelsById = null)
        {
            SendLabelClient client = new SendLabelClient(_context);

            if (labelsById == null)
            {
                List<Label> allCreatedLabels = await GetAllCreatedLabels(productCommunicationsWithLabels);
                // ToDictionary throws if the returned labels contain a repeated id.
                labelsById = allCreatedLabels.ToDictionary(x => x.Id);
            }

            foreach (ProductCommunication productCommunication in productCommunicationsWithLabels)
            {
                List<Label> labels = labelsById.GetValuesFromDictionary(productCommunication.LabelIds.EntityIds.ToList());
                // A Failure status only keeps the id from being added, while a thrown exception
                // can also remove it.
                bool canMarkProductCommunicationAsSent = true;
                bool error = false;

                foreach (Label label in labels)
                {
                    try
                    {
                        // Each label is wrapped in its own container root node and sent as a
                        // separate request.
                        XmlTree xmlTree = new XmlTree(_xmlHelper.XmlRootPlural); // adding the Link container node
                        xmlTree.Append(label.XmlData);

                        DataUploaderRequestStatus requestStatus = await client.SendLabelToBestmixConnect(productCommunication.CommunicationRoute, logs, label, xmlTree.GetConstructedTree(true));

                        if (requestStatus == DataUploaderRequestStatus.Exception)
                        {
                            return false;
                        }
                        else if (requestStatus == DataUploaderRequestStatus.Failure)
                        {
                            canMarkProductCommunicationAsSent = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        error = true;
                        AddErrorToLogs(logs, productCommunication, ex);
                    }
                }

                // For example, if label A returns Failure and label B succeeds, error stays false
                // and canMarkProductCommunicationAsSent is false, so the id is neither added nor
                // removed.
                if (error)
                {
                    if (productCommunication.CommunicationRoute.DomainSubTypeName == BestmixCommunicationRouteType.ProductsAndLabels.Name)
                    {
                        productCommunicationIdsToBeMarkedAsSent.Remove(productCommunication.Id);
                    }
                }
                else if (canMarkProductCommunicationAsSent)
                {
                    productCommunicationIdsToBeMarkedAsSent.Add(productCommunication.Id);
                }
            }

            return true;
        }

        private async Task<List<Label>> GetAllCreatedLabels(IEnumerable<ProductCommunication> productCommunications)
        {
            // Ids from all communications are gathered into one list, so a label shared by two
            // communications is requested twice in the single BatchGetByIds call.
            IEnumerable<int> allLabelIds = productCommunications.SelectMany(x => x.LabelIds.EntityIds.Select(a => a));

            string resultJson = (await _apiFunctionExecutor.ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new Label(), new FunctionArgument().WithIntList(allLabelIds))).Result.Json;
            return resultJson.FromJson<List<Label>>();
        }

        private Task<List<ResurrectedLabelDefinitionData>> GetLabelDefinitionData(List<Label> allCreatedLabels)
        {
            return _labelHelper.ReconstructLabelDefinitionFromLabels(allCreatedLabels);
        }

        private static LabelDefinition GetLabelDefinition(IEnumerable<ResurrectedLabelDefinitionData> reconstructLabelDefinitions, Label label)
        {
            // A definition matches only when the label id, the definition id and the definition's
            // first print language all equal the label's. First throws when nothing matches, so
            // Ensure only catches a match whose LabelDefinition is null.
            LabelDefinition definition = reconstructLabelDefinitions.First(x => x.LabelId == label.Id && x.LabelDefinitionId == label.LabelDefinitionId && x.LabelDefinition.PrintSettings.Language1Id == label.LanguageId).LabelDefinition;
            Ensure.That(definition != null, "LabelDefinition should not be NULL at this point!");
            return definition;
        }

        private static void AddErrorToLogs(ICollection<ImportExportLog> logs, ProductCommunication productCommunication, Exception ex)
        {
            // One entry per failing label, keyed by the route's code, carrying the full exception
            // text.
            logs.Add(new ImportExportLog
            {
                DomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                DomainKey = productCommunication.CommunicationRoute.Code,
                OverrideTokenName = BestmixToken.UILabel_ExportError.Name,
                Exception = ex.ToString()
            });
        }

        public static string ApplyLabelPlaceHolders(string exportFilePath, Label label, ListProduct product, string windowsUser, string userName)
        {
            // A null path or one without '%' is returned unchanged, before any product or label
            // field is read.
            if (exportFilePath == null || !exportFilePath.Contains("%"))
            {
                return exportFilePath;
            }

            string path = FileHelper.ApplyPlaceholder(exportFilePath, "%WindowsUser%", windowsUser);
            // %Time% and %Date% read the clock on each call, so labels exported moments apart can
            // get different names; at 14:05:09 %Time% becomes 140509.
            path = FileHelper.ApplyPlaceholder(path, "%Time%", DateTime.Now.ToString("HHmmss"));
            path = FileHelper.ApplyPlaceholder(path, "%Date%", DateTime.Now.ToString("yyyyMMdd"));
            path = FileHelper.ApplyPlaceholder(path, "%Name%", userName);
            // A CustomerId of -1 marks no customer, and null is passed instead of reading
            // product.Customer.
            path = FileHelper.ApplyPlaceholder(path, "%CustomerCode%", product.CustomerId == -1 ? null : product.Customer.Code);
            path = FileHelper.ApplyPlaceholder(path, "%CustomerDescription%", product.CustomerId == -1 ? null : product.Customer.DescriptionText);
            path = FileHelper.ApplyPlaceholder(path, "%SiteCode%", product.Site.Code);
            path = FileHelper.ApplyPlaceholder(path, "%SiteDescription%", product.Site.DescriptionText);
            path = FileHelper.ApplyPlaceholder(path, "%ProductCode%", product.Code);
            path = FileHelper.ApplyPlaceholder(path, "%ProductDescription%", product.DescriptionText);
            path = FileHelper.ApplyPlaceholder(path, "%ProductExtendedDescription%", product.ExtendedDescriptionText);
            path = FileHelper.ApplyPlaceholder(path, "%ProductVersion%", product.Version.ToString());
            // Label fields are applied twice, with the prefixes Label and ProductSpecification, so
            // %LabelCode% and %ProductSpecificationCode% both resolve to the label's code.
            path = ApplyLabelFieldsPlaceHolders(label, path, "Label");
            path = ApplyLabelFieldsPlaceHolders(label, path, "ProductSpecification");
            return path;
        }

        private static string ApplyLabelFieldsPlaceHolders(Label label, string path, string prefix)
        {
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "Code%", label.Code);
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "Description%", label.DescriptionText);
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "ExtendedDescription%", label.ExtendedDescriptionText);
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "SiteCode%", label.Site.Code);
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "SiteDescription%", label.Site.DescriptionText);
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "CustomerCode%", label.CustomerId == -1 ? null : label.Customer.Code);
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "CustomerDescription%", label.CustomerId == -1 ? null : label.Customer.DescriptionText);
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "LanguageCode%", label.Language.Code);
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "DefinitionCode%", label.LabelDefinition.Code);
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "Version%", label.Version.ToString());
            // These use the label's stored creation time, so unlike %Time% they give the same
            // result on every export of that label.
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "CreationTime%", label.CreatedOnLocalTime.ToString("HHmmss"));
            path = FileHelper.ApplyPlaceholder(path, "%" + prefix + "CreationDate%", label.CreatedOnLocalTime.ToString("yyyyMMdd"));
            return path;
        }

        /// <summary>
        /// Starts a new document with the container root node. It loads the existing file only when
        /// that file exists and the route action is Append. The label is then added and the whole
        /// file is rewritten.
        /// </summary>
        private void WriteXmlToFile(string exportFilePath, string xmlLabelContent, ListCommunicationRoute communicationRoute)
        {
            XmlTree xmlTree = new XmlTree(_xmlHelper.XmlRootPlural); // adding the Link container node

            if (File.Exists(exportFilePath) && communicationRoute.LabelActionName == BestmixFileActionType.Append.Name)
            {
                xmlTree = new XmlTree(exportFilePath);
            }

            xmlTree.Append(xmlLabelContent);

            File.WriteAllText(exportFilePath, xmlTree.GetConstructedTree(true));
        }
    }
}
