/*
 * Internal translations strategy: it lists extra metadata keys per field name, exports
 * translations from settings as strings, and imports meta files asynchronously through an API
 * client.
 */
using Norrorel.Framework.ApiInterfaces;
using Bestmix.Frontend.ViewModels.Dtos.Translations;

namespace Bestmix.Frontend.ViewModels.Helpers;

internal interface ITranslationsStrategy
{
    List<string> GetExtraMetadataKeys(string fieldName);

    List<string> ExportTranslations(ExportTranslationSettings settings);

    Task<List<string>> ImportTranslations(List<TranslationMetaFileInfo> files, INorrorelApiClient apiClient);
}
