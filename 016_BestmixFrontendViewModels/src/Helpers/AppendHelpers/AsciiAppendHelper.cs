/*
 * Appends products to an existing ASCII export file. The products are rendered by the shared
 * export transformation with invariant number formatting and no user name, and all of the output
 * except its first line is written to the end of the file.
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
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers.AppendHelpers
{
    public class AsciiAppendHelper : IAppendHelper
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

            // Skip(1) drops the first line, so for output "L1", "L2", "L3" separated by newlines
            // only "L2" and "L3" remain.
            string[] newLinesOfTransformedExportData = 
                ImportExportTransformationHelper.TransformExport(BestmixDomainType.Product, BestmixImportExportFileLayoutType.Ascii, transformationData)
                    .Split([Environment.NewLine], StringSplitOptions.None)
                    .Skip(1)
                    .ToArray();

            var combinedExportData = string.Join(Environment.NewLine, newLinesOfTransformedExportData);

            // No separator is written before the new text, so it starts directly after the file's
            // current last character.
            await using var writer = new StreamWriter(filePath, append: true);
            await writer.WriteAsync(combinedExportData);
        }
    }
}
