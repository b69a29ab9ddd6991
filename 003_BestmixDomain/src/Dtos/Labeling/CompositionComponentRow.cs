/*
 * Holds one composition component row for labeling: a layout component id, a set of language ids,
 * an optional fixed language id, and a ManualCompositionComponentsKey. The constructor builds that
 * key from the component id and the language ids. Each setter returns early when the value is
 * unchanged and otherwise raises change notifications. Changing an id also notifies the resolved
 * list object and CompositionComponentRowDisplay, so bound views refresh. LayoutComponent and
 * FixedLanguage are looked up from their ids through GetListObject on every read and are left out
 * of JSON, so only the ids are serialized.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Labeling
{
    public class CompositionComponentRow : OverwritableObjectWithListObjects
    {
        private ManualCompositionComponentsKey _manualCompositionComponentsKey;
        private int _LayoutComponentId;
        private int _FixedLanguageId;
        private HashSet<int> _LanguageIds;
        public CompositionComponentRow() { }
        /// <summary>
        /// The ids are assigned before the key is built because the key reads them back through the
        /// properties. Changing LayoutComponentId or LanguageIds later does not update the key.
        /// </summary>
        public CompositionComponentRow(int layoutComponentId, HashSet<int> languageIds)
        {
            LayoutComponentId = layoutComponentId;
            LanguageIds = languageIds;
            ManualCompositionComponentsKey =
               new ManualCompositionComponentsKey(LayoutComponentId, LanguageIds); ;
        }
        
        public ManualCompositionComponentsKey ManualCompositionComponentsKey
        {
            get => _manualCompositionComponentsKey;
            set
            {
                // Equals(object, object) treats two nulls as equal and otherwise defers to the key
                // type's own Equals.
                if (Equals(_manualCompositionComponentsKey, value))
                {
                    return;
                }
                _manualCompositionComponentsKey = value;
                NotifyOfPropertyChange(nameof(ManualCompositionComponentsKey));
            }
        }
        /// <summary>
        /// With no resolved fixed language this is the component's display value, or "" when that
        /// is also missing. With a fixed language both parts are joined: "Ingredients" and
        /// "English" give "Ingredients - English". A missing component yields " - English", because
        /// concatenating a null string adds nothing.
        /// </summary>
        public string CompositionComponentRowDisplay => FixedLanguage == null ? LayoutComponent?.DisplayValue ?? "" : LayoutComponent?.DisplayValue + " - " + FixedLanguage?.DisplayValue;

        public int LayoutComponentId
        {
            get => _LayoutComponentId;
            set
            {
                if (_LayoutComponentId == value)
                {
                    return;
                }

                _LayoutComponentId = value;
                // LayoutComponent and the display string both derive from this id, so they are
                // notified together with the id itself.
                NotifyOfPropertyChange(nameof(LayoutComponent));
                NotifyOfPropertyChange(nameof(CompositionComponentRowDisplay));
                NotifyOfPropertyChange(nameof(LayoutComponentId));
            }
        }

        [JsonIgnore]
        public ListLayoutComponent LayoutComponent => GetListObject<ListLayoutComponent>(LayoutComponentId, true);

        public int FixedLanguageId
        {
            get => _FixedLanguageId;
            set
            {
                if (_FixedLanguageId == value)
                {
                    return;
                }

                _FixedLanguageId = value;
                // FixedLanguage and the display text depend on this id, so both are notified with
                // it.
                NotifyOfPropertyChange(nameof(FixedLanguage));
                NotifyOfPropertyChange(nameof(CompositionComponentRowDisplay));
                NotifyOfPropertyChange(nameof(FixedLanguageId));
            }
        }

        [JsonIgnore]
        public ListDataLanguage FixedLanguage => GetListObject<ListDataLanguage>(FixedLanguageId, true);

        public HashSet<int> LanguageIds
        {
            get => _LanguageIds;
            set
            {
                // HashSet does not override Equals, so this compares references. A new set with
                // the same ids still notifies, and changing the current set in place raises
                // nothing.
                if (Equals(_LanguageIds, value))
                {
                    return;
                }
                _LanguageIds = value;
                NotifyOfPropertyChange(nameof(LanguageIds));
            }
        }
    }

}
