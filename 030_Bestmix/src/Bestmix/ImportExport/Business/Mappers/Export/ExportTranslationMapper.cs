/*
 * Builds one export translation from a localized text, and returns null when its language cannot
 * be resolved to an export code.
 */
using Norrorel.Framework.Blobs.Common;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.Domain.DomainInterfaces;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportTranslationMapper
{
    public static async Task<ImportExportTranslation> Map(LocaleValue text, Configuration configuration,
        ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog)
    {
        var exportText = new ImportExportTranslation();
        // SetCode writes the resolved code through the callback. On a false result, the
        // half-filled translation is discarded.
        if (!await exportHelper.SetCode<ListDataLanguage>(code => exportText.LanguageCode = code,
                text.LanguageId, isValidAndLog, configuration.Settings)) return null;
        exportText.Description = text.Text;

        return exportText;
    }
}
