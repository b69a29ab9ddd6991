/*
 * Export helper that serves cached list data to its base class and turns localized texts into
 * export translations. MultiLanguageTextDto values are unpacked into single locale texts. Each
 * non-empty text is mapped through ExportTranslationMapper, and only complete results are appended
 * to the caller's list.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.ImportExport.Business.Mappers.Export;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.Domain.DomainInterfaces;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Bestmix.ImportExport.Business.Helpers;

public class ExportHelper : BaseExportHelper
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly IBestmixSharedBusinessServices _sharedBusinessServices;

    public ExportHelper(IBestmixSharedBusinessServices sharedBusinessServices, ConcurrentDictionary<int, CrossReferenceTable> crossReferenceTablesById = null)
        : base(sharedBusinessServices, sharedBusinessServices.SecurityManager, crossReferenceTablesById)
    {
        _sharedBusinessServices = sharedBusinessServices;
    }

    /// <summary>
    /// Serves data from the shared list-object cache without awaiting anything, so the returned
    /// task is already completed.
    /// </summary>
    protected override Task<List<IListObject>> GetData(Type type) => Task.FromResult(_sharedBusinessServices.ListObjectCache.Get(type).ToList());

    public static async Task MapDescription(List<ImportExportTranslation> descriptions, Configuration configuration,
        ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog, LocaleValue text)
    {
        var description = await ExportTranslationMapper.Map(text, configuration, exportHelper, isValidAndLog);
        // Drops the translation when the language lookup failed and returned null, when no
        // language code was set, or when the text is null or empty.
        if (description is not null && description.LanguageCode is not null && description.Description.IsNotNullOrEmpty())
            descriptions.Add(description);
    }


    public static async Task MapDescriptionsFromMultiLanguageTextRead(List<ImportExportTranslation> descriptions, IMultiLanguageTextRead multiLanguageTextRead, Configuration configuration, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog)
    {
        // Only MultiLanguageTextDto instances are read; any other IMultiLanguageTextRead adds
        // nothing to the list.
        if (multiLanguageTextRead is MultiLanguageTextDto dto)
        {
            var multiLanguageText = new MultiLanguageText(dto);
            foreach (var text in multiLanguageText)
            {
                // Empty texts are skipped before mapping, so no language lookup runs for them.
                // Each mapping is awaited in turn, which keeps the list in source order.
                if (text.Text.IsNotNullOrEmpty())
                    await MapDescription(descriptions, configuration, exportHelper, isValidAndLog, text);
            }
        }
    }
}
