/*
 * Holds a text layout component whose content maps a language id to its text. Its per-language
 * copy keeps one entry, keyed by the requested language id, and takes the caller's print settings.
 * indexByLanguageId is not used, because the content is keyed by id rather than by position.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Labeling
{
    public class LayoutComponentTextData : ILayoutComponentData
    {
        public int LayoutComponentId { get; set; }

        public string LayoutComponentCode { get; set; }

        public Dictionary<int, string> Content { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public BestmixLayoutComponentType LayoutComponentType => BestmixLayoutComponentType.LayoutComponentText;
        
        public LabelPrintSettings PrintSettings { get; set; }

        /// <summary>
        /// Always false for text components, whatever Content holds.
        /// </summary>
        public bool HasData => false;
        
        public ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId, LabelPrintSettings newPrintSettings)
        {
            // Content is replaced by a new single-entry dictionary, so the source map stays
            // intact.
            return new LayoutComponentTextData
            {
                LayoutComponentId = LayoutComponentId,
                LayoutComponentCode = LayoutComponentCode,
                Content = new Dictionary<int, string> { { languageId, Content.GetValueForKey(languageId) } },
                PrintSettings = newPrintSettings
            };
        }
    }
}
