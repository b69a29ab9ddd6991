/*
 * Holds one selected allergen as a blob value, with its sort sequence, tree position and optional
 * display text, plus a collection that returns the selected allergen ids in sequence order. The
 * allergen id also serves as DomainKey, EntityId, HierarchicalId and Id, so changing it raises
 * change notifications for every property read from it. The allergen and parent allergen are not
 * stored but looked up through GetListObject from their ids on each read. The collection can drop
 * entries whose allergen is blocked by security before ordering by Sequence and projecting ids.
 */
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    using System;
    using System.Collections.Generic;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.ListObjects;
    using Newtonsoft.Json;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.BlobInterfaces;
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.ListObjects;

    public class AllergenSelectionValue
        : BlobValue, IDisplayHierarchical, IHierarchical, IHasId, IHasDisplayToken, IHasImage, IHasSequence
    {
        private int allergenId;
        private int sequence;
        private int? parentId;
        private int siblingPosition;
        private string customDisplayValue;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(AllergenId);

        [AlwaysAvailableField]
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty(PropertyName = "Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Allergen")]
        public int AllergenId
        {
            get
            {
                return this.allergenId;
            }

            set
            {
                // Returning early on an equal value keeps bound views from receiving notifications
                // when nothing changed.
                if (this.allergenId == value)
                {
                    return;
                }

                this.allergenId = value;

                // Each name raised here is a property that reads allergenId, so all of them must
                // refresh together when the id changes.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("Allergen");
                this.NotifyOfPropertyChange("DisplayValue");
                this.NotifyOfPropertyChange("EntityId");
                this.NotifyOfPropertyChange("HierarchicalId");
                this.NotifyOfPropertyChange("Id");
                this.NotifyOfPropertyChange("AllergenId");
            }
        }

        [JsonIgnore]
        public ListAllergen Allergen
        {
            get
            {
                // Resolved from AllergenId on every read rather than held in a field, so it always
                // follows the current id.
                return this.GetListObject<ListAllergen>(this.AllergenId, true);
            }
        }

        [JsonProperty(PropertyName = "Seq")]
        [DatabaseField()]
        public int Sequence
        {
            get
            {
                return this.sequence;
            }

            set
            {
                if (this.sequence == value)
                {
                    return;
                }

                this.sequence = value;
                this.NotifyOfPropertyChange("Sequence");
            }
        }

        [JsonIgnore]
        public int EntityId
        {
            get
            {
                return this.AllergenId;
            }
        }

        [JsonIgnore]
        public int HierarchicalId
        {
            get
            {
                return this.AllergenId;
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "PId")]
        [AlwaysAvailableField]
        public int? ParentId
        {
            get
            {
                return this.parentId;
            }

            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so clearing or setting a parent both count as changes.
                if (Nullable.Equals(this.parentId, value))
                {
                    return;
                }

                this.parentId = value;
                // ParentAllergen is computed from parentId, so it is announced alongside ParentId.
                this.NotifyOfPropertyChange("ParentAllergen");
                this.NotifyOfPropertyChange("ParentId");
            }
        }

        [JsonIgnore]
        public ListAllergen ParentAllergen => this.GetListObject<ListAllergen>(this.ParentId, true);

        [DatabaseField]
        [JsonProperty(PropertyName = "Sib")]
        [AlwaysAvailableField]
        public int SiblingPosition
        {
            get
            {
                return this.siblingPosition;
            }

            set
            {
                if (this.siblingPosition == value)
                {
                    return;
                }

                this.siblingPosition = value;
                this.NotifyOfPropertyChange("SiblingPosition");
            }
        }

        [JsonIgnore]
        public NorrorelImage Image => BestmixImage.Allergen;

        [JsonIgnore]
        public int Id
        {
            get
            {
                return this.AllergenId;
            }

            // Writing Id goes through the AllergenId setter, so every notification that setter
            // raises also fires here.
            set
            {
                if (this.Id == value)
                {
                    return;
                }

                this.AllergenId = value;
                this.NotifyOfPropertyChange("Id");
            }
        }

        /// <summary>
        /// A non-null custom text wins even if it is empty, because ?? only tests for null;
        /// otherwise the allergen's description is shown.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue =>
            this.CustomDisplayValue ?? this.Allergen.DescriptionOrNoDescription;

        [JsonIgnore]
        public string CustomDisplayValue
        {
            get
            {
                return this.customDisplayValue;
            }

            set
            {
                // Ordinal comparison means a change of case counts as a new value and triggers
                // notifications; setting null over null does not.
                if (string.Equals(this.customDisplayValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.customDisplayValue = value;
                this.NotifyOfPropertyChange("DisplayValue");
                this.NotifyOfPropertyChange("CustomDisplayValue");
            }
        }

        public override string ToString()
        {
            // DisplayValue already prefers CustomDisplayValue, so this returns the same text as
            // DisplayValue.
            return this.CustomDisplayValue ?? this.DisplayValue;
        }

        /// <summary>
        /// Explicit interface implementation that exposes the base class display token through
        /// IHasDisplayToken.
        /// </summary>
        NorrorelTranslateToken IHasDisplayToken.DisplayToken => base.DisplayToken;
    }

    public class AllergenSelectionValueCollection
        : BlobValueCollection<AllergenSelectionValue>
    {
        public AllergenSelectionValueCollection()
        { }

        public AllergenSelectionValueCollection(IEnumerable<Blobs.AllergenSelectionValue> content)
        {
            AddRange(content);
        }

        /// <summary>
        /// Example: entries (id 7, seq 2) and (id 3, seq 1) give [3, 7]. OrderBy is stable, so
        /// entries with equal Sequence keep their collection order. An empty collection gives an
        /// empty list.
        /// </summary>
        public List<int> GetAllergenSequence(bool excludeBlockedBySecurity = false)
        {
            var selected = this
                .Where(x => !excludeBlockedBySecurity || !((ListObject)x.Allergen).BlockedBySecurity)
                .OrderBy(x => x.Sequence);

            return selected.Select(x => x.AllergenId)
                .ToList();
        }
    }
}
