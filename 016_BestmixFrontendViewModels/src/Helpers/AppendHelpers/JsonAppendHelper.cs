/*
 * Appends products to a JSON file. The whole existing file is read and deserialized, the new
 * products are added to its product list, and the combined object is serialized and written back
 * through the file IO helper.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Helpers.AppendHelpers.Interfaces;
using Bestmix.ImportExport.Domain.Helpers;
using System.Threading.Tasks;
using Bestmix.ImportExport.Domain.ImportExportData;

namespace Bestmix.Frontend.ViewModels.Helpers.AppendHelpers
{
    public class JsonAppendHelper : IAppendHelper
    {
        public async Task AppendAsync(string filePath, ImportExportProducts newData, string dataLanguage, ConfigurationSettings settings)
        {
            var existingText = await ImportExportFileIOHelper.ReadFromFile(BestmixDomainType.Product, filePath, BestmixImportExportFileLayoutType.BestmixJSON, dataLanguage);
            var existingData = existingText.FromJson<ImportExportProducts>(ImportExportSettings.EntitySettings);

            // The existing products stay first, and the new ones follow in their given order.
            existingData.Products.AddRange(newData.Products);

            var combinedResult = existingData.ToJson(ImportExportSettings.ExportSettings);

            // The whole file is replaced rather than appended to.
            await ImportExportFileIOHelper.WriteToFile(BestmixDomainType.Product, filePath, null, combinedResult, 
                BestmixImportExportFileLayoutType.BestmixJSON, dataLanguage, settings);
        }
    }
}
