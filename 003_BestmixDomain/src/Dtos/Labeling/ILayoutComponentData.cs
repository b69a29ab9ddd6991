/*
 * Data of one label layout component: its id, type, print settings and a has-data flag.
 */
using System.Collections.Generic;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Domain.Dtos.Labeling;

public interface ILayoutComponentData
{
    int LayoutComponentId { get; set; }
    BestmixLayoutComponentType LayoutComponentType { get; }
    LabelPrintSettings? PrintSettings { get; set; }

    bool HasData { get; }
    /// <summary>
    /// Produces the data for one language, given a language-to-index map and optional new print
    /// settings.
    /// </summary>
    ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId, LabelPrintSettings? newPrintSettings);
}
