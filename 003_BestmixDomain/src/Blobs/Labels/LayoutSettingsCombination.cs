/*
 * Stores a list of layout-component values as one blob property and supplies the typed collection
 * that holds them, with lookup by numeric id through each value's domain key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs.Labels
{
	public class LayoutSettingsCombination : BlobObject
	{
        private LayoutSettingsCombinationValueCollection _layoutComponents;
        public LayoutSettingsCombination()
        {
            // Assigned through the setter, so LayoutComponents is non-null after construction.
            LayoutComponents = new LayoutSettingsCombinationValueCollection();
        }

        [JsonProperty("LC")]
        [DatabaseField]
        public LayoutSettingsCombinationValueCollection LayoutComponents
        {
            get { return _layoutComponents; }
            set
            {
                if(Equals(_layoutComponents, value)) return;
                _layoutComponents = value;
                NotifyOfPropertyChange(nameof(LayoutComponents));
            }
        }
    }
    public class LayoutSettingsCombinationValueCollection : BlobValueCollection<LayoutSettingCombinationValue>
    {
        public LayoutSettingsCombinationValueCollection() : base() { }
        public LayoutSettingsCombinationValueCollection(IEnumerable<LayoutSettingCombinationValue> content) { AddRange(content); }

        public override BlobValueCollection<LayoutSettingCombinationValue> WithoutEmpty()
        {
            // Copies every item into a new collection of the derived type without filtering any of
            // them.
            return new LayoutSettingsCombinationValueCollection(this);
        }

        public LayoutSettingCombinationValue Find(int id)
        {
            // Builds a throwaway value from the id only to obtain its DomainKey, then looks that
            // key up in this collection.
            return GetByDomainKey(new LayoutSettingCombinationValue(id).DomainKey);
        }
    }
}
