/*
 * Holds the text settings of a layout component: multi-language content, a language id and the
 * name of a font source. Content and the font name are the JSON-persisted fields, while Language
 * and UseFontFrom are resolved on demand from their id or name. It reports no custom blob
 * references, returning an empty set and throwing on any removal request.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Domain.Blobs.Labels
{
    public class LayoutSettingsText : BlobObject, ILayoutComponentSettings, IHasCustomBlobReferences
    {
        private int _languageId;
        private MultiLanguageText _content;
        private String _useFontFromName;
        /// <summary>
        /// LanguageId carries JsonIgnore and no DatabaseField, unlike Content and UseFontFromName.
        /// </summary>
        [JsonIgnore]
        public Int32 LanguageId
        {
            get { return _languageId; }
            set
            {
                if (_languageId == value)
                    return;
                _languageId = value;
                // Language is looked up from LanguageId, so its change is announced together with
                // the id.
                NotifyOfPropertyChange("Language");
                NotifyOfPropertyChange("LanguageId");
            }
        }

        [JsonIgnore, FieldToken("Field_Language")]
        public ListDataLanguage Language
        {
            get { return GetListObject<ListDataLanguage>(LanguageId, true); }
        }

        [DatabaseField, JsonProperty("Content")]
        public MultiLanguageText Content
        {
            get { return _content; }
            set
            {
                if (_content == value)
                    return;
                _content = value;
                NotifyOfPropertyChange("Content");
            }
        }

        /// <summary>
        /// Stored JSON uses the short key UFFN. If this name changes, existing JSON written under
        /// UFFN no longer fills this property.
        /// </summary>
        [DatabaseField, JsonProperty("UFFN")]
        public String UseFontFromName
        {
            get { return _useFontFromName; }
            set
            {
                // The comparison is ordinal, so a change in letter case counts as a new value and
                // raises notices for both the name and UseFontFrom.
                if (string.Equals(_useFontFromName, value, StringComparison.Ordinal))
                    return;

                _useFontFromName = value;
                NotifyOfPropertyChange("UseFontFrom");
                NotifyOfPropertyChange("UseFontFromName");
            }
        }

        [JsonIgnore]
        public LayoutComponentUseFontFrom UseFontFrom
        {
            // Resolved by name on every read, so it follows the current UseFontFromName without
            // caching.
            get { return NorrorelEnum.GetByName<LayoutComponentUseFontFrom>(UseFontFromName); }
        }

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            // A new empty collection means this blob declares no entity references for any field
            // name.
            return new EntityBlobReferenceCollection();
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Every call throws a Database-coded NorrorelException, so this blob never removes a
            // reference on request.
            throw new NorrorelException(NorrorelExceptionCode.Database,
                                     "Cannot remove a blocking relation on AnalysisLayoutSettings", null, null, null);
        }
    }
}
