/*
 * Appends products to a Bestmix XML file. The existing file is loaded and the new products are
 * rendered as a separate XML document. Their ProductCommunication elements are then moved under
 * the existing ProductCommunications element, and the whole document is written back as UTF-8.
 */
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Helpers.AppendHelpers.Interfaces;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace Bestmix.Frontend.ViewModels.Helpers.AppendHelpers
{
    public class XmlAppendHelper : IAppendHelper
    {
        public async Task AppendAsync(string filePath, ImportExportProducts newData, string dataLanguage, ConfigurationSettings settings)
        {
            var transformationData = new ExportTransformationData
            {
                ExportUsername = null,
                DataLanguageCode = dataLanguage,
                ExportDateTime = DateTime.Now,
                NumberFormatInfo = CultureInfo.InvariantCulture.NumberFormat,
                Settings = settings,
                Items = newData
            };

            var doc = new XmlDocument();
            var existingXml = await File.ReadAllTextAsync(filePath, Encoding.UTF8).ConfigureAwait(false);
            doc.LoadXml(existingXml);

            // The search looks only for a direct child of the root element.
            var communicationsElement = doc.DocumentElement!.SelectSingleNode("ProductCommunications");

            var newXml = ImportExportTransformationHelper.TransformExport(BestmixDomainType.Product, BestmixImportExportFileLayoutType.BestmixXML, transformationData);

            var newDoc = new XmlDocument();
            newDoc.LoadXml(newXml);

            // ImportNode makes a deep copy owned by doc, which is needed because AppendChild
            // rejects nodes that belong to another document.
            var importedNode = doc.ImportNode(newDoc.DocumentElement!, true);
            // Only the ProductCommunication elements are taken from the rendered document, and the
            // rest of it is discarded.
            var newProductCommunications = importedNode.SelectNodes("ProductCommunications/ProductCommunication")!;

            // AppendChild moves each node out of the imported tree, so the nodes are copied into
            // a list first and every node is still visited.
            foreach (XmlNode productNode in newProductCommunications.Cast<XmlNode>().ToList())
            {
                communicationsElement!.AppendChild(productNode);
            }

            // The complete document is rewritten, so the file is replaced rather than appended to.
            var updatedXml = doc.OuterXml;
            await File.WriteAllTextAsync(filePath, updatedXml, Encoding.UTF8).ConfigureAwait(false);
        }
    }
}
