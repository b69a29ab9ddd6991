/*
 * Appends products to a CSV file by rendering them through the shared export transformation, with
 * invariant number formatting and no user name, and writing the complete result to the end of the
 * file.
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
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers.AppendHelpers
{
    public class CsvAppendHelper : IAppendHelper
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

            // Unlike the ASCII and DAT helpers, nothing is cut from the rendered text before it is
            // written.
            var dataToWrite = ImportExportTransformationHelper.TransformExport(BestmixDomainType.Product, BestmixImportExportFileLayoutType.Csv, transformationData);

            // With append set, StreamWriter creates the file when it is missing.
            await using var writer = new StreamWriter(filePath, append: true);
            await writer.WriteAsync(dataToWrite);
        }
    }
}
