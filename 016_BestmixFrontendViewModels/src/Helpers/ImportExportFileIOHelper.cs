/*
 * Moves import/export data between files on disk and in-memory IImportExport objects. Reading
 * copies the source file to a temporary file and, when a layout is named, runs an import
 * transformation on that copy. It then returns either the transformed object or JSON text, and
 * both public read methods share one private worker. Writing builds export transformation data
 * from an object or from JSON, transforms it with the export layout, and copies the result to the
 * target path through a temporary file.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Blobs;
using Bestmix.ImportExport.Domain;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Helpers;
using Bestmix.ImportExport.Domain.Transformations.Dtos;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class ImportExportFileIOHelper
{
    public static async Task<TImportExport?> ReadFromFile<TImportExport>(NorrorelDomainType domainType,
        string importFile, BestmixImportExportFileLayoutType importFileLayout,
        string dataLanguageCode, ConfigurationSettings settings, IEnumerable<string> languageCodes)
        where TImportExport : class, IImportExport
    {
        (string rawContent, IImportExport? importExport) = await ReadFromFile(domainType, importFile, importFileLayout,
            dataLanguageCode, settings, languageCodes);
        // A transform result is returned through an `as` cast, so a result of another type gives
        // null and the raw JSON is not parsed as a fallback.
        if (importExport != null)
            return importExport as TImportExport;

        // Reached only when no transform ran or it returned null, so the content is the file's own
        // text and is parsed as JSON.
        return rawContent.FromJson<TImportExport>();
    }

    public static async Task<string> ReadFromFile(NorrorelDomainType domainType,
        string importFile, BestmixImportExportFileLayoutType importFileLayout, string? dataLanguageCode = null)
    {
        // Only the product domain type is accepted. Settings and language codes go to the worker
        // as null, and the caller gets text: the transform result serialized to JSON, or the file
        // content unchanged.
        Ensure.That(domainType.Name.Equals(BestmixDomainType.Product.Name), "Type: Name is not expected in SendProducts.");

        return (await ReadFromFile(domainType, importFile, importFileLayout, dataLanguageCode, null, null)).rawContent;
    }

    private static async Task<(string rawContent, IImportExport? importExport)> ReadFromFile(NorrorelDomainType domainType,
        string importFile, BestmixImportExportFileLayoutType importFileLayout,
        string? dataLanguageCode, ConfigurationSettings? settings, IEnumerable<string>? languageCodes)
    {
        IImportExport? importExport = null;
        // GetTempFileName already creates an empty file, so the copy has to overwrite it. Working
        // on the copy leaves the source file untouched.
        string tempFile = Path.GetTempFileName();
        File.Copy(importFile, tempFile, true);
        var importTransformationData = new ImportTransformationData
        {
            TempFile = tempFile,
            DataLanguageCode = dataLanguageCode,
            Settings = settings,
            LanguageCodes = languageCodes
        };
        // A layout without a name means no transformation, so importExport stays null and the raw
        // text is returned as read.
        if (importFileLayout.Name != null)
        {
            importExport = await ImportExportTransformationHelper.GetTransformImportResult(domainType, importFileLayout,
                importTransformationData);
        }

        string rawContent = File.ReadAllText(tempFile);

        File.Delete(tempFile);

        return (importExport?.ToJson(ImportExportSettings.ExportSettings) ?? rawContent, importExport);
    }

    public static Task WriteToFile(NorrorelDomainType domainType, string? exportPath,
        IImportExport? importExport, string data, BestmixImportExportFileLayoutType? exportFileLayout,
        string dataLanguageCode, ConfigurationSettings settings, string? userName = null, DateTime? exportDate = null)
    {
        // Without a target path nothing is written. The method runs synchronously and hands back
        // an already completed Task.
        if (exportPath == null) return Task.CompletedTask;
        
        var exportTransformationData = new ExportTransformationData
            {
                ExportUsername = userName,
                DataLanguageCode = dataLanguageCode,
                ExportDateTime = exportDate ??= DateTime.Now,
                NumberFormatInfo = System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
                Settings = settings,
                Items = importExport ??
                        data.FromJson<Bestmix.ImportExport.Domain.ImportExportData.ImportExportProducts>(ImportExportSettings
                            .EntitySettings)!
            };
        if (exportFileLayout != null)
        {
            string fileContent = ImportExportTransformationHelper.TransformExport(domainType, exportFileLayout,
                exportTransformationData);
                
            // Nothing is written for a null layout or empty content. Otherwise the text goes to a
            // temp file, which is copied over any existing export file and then deleted.
            if (fileContent.IsNotNullOrEmpty())
            {
                string tempPath = Path.GetTempFileName();
                File.WriteAllText(tempPath, fileContent);
                File.Copy(tempPath, exportPath, true);
                File.Delete(tempPath);
            }
        }

        return Task.CompletedTask;
    }
}
