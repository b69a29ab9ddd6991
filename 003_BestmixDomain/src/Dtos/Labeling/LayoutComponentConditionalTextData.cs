/*
 * Label component holding optional text keyed by language id. Its language projection copies the
 * settings and keeps one Content entry, found by the language id itself rather than by an array
 * index.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Newtonsoft.Json;
using System.Collections.Generic;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.Labeling;

public class LayoutComponentConditionalTextData : ILayoutComponentData
{
    public int LayoutComponentId { get; set;  }

    [JsonIgnore] public BestmixLayoutComponentType LayoutComponentType => BestmixLayoutComponentType.LayoutComponentConditionalText;

    public LabelPrintSettings PrintSettings { get; set; }

    public string LayoutComponentCode { get; set; }

    public Dictionary<int, string> Content { get; set; }

    public bool ShowText { get; set; }

    /// <summary>
    /// Reports data exactly when ShowText is set, whatever Content holds.
    /// </summary>
    public bool HasData => ShowText;

    public bool NotImplemented { get; set; }

    public ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId, LabelPrintSettings newPrintSettings)
    {
        // The new Content dictionary holds a single pair, keyed by the same languageId it was
        // looked up with.
        return new LayoutComponentConditionalTextData
               {
                       LayoutComponentId = LayoutComponentId, LayoutComponentCode = LayoutComponentCode,
                       Content = new Dictionary<int, string> { { languageId, this.Content.GetValueForKey(languageId) } },
                       NotImplemented = NotImplemented, PrintSettings = newPrintSettings,
                       ShowText = ShowText
               };
    }
}
