/*
 * Holds one nutrient row of a ration template's feeding-sheet selection: a nutrient id, a show
 * flag and the name of a feeding-sheet nutrient constraint, stored as database fields under short
 * JSON names. The id and the constraint name together form the domain key, so each setter that
 * touches a key part also raises change notices for DomainKey and for the properties derived from
 * that part. The nutrient list object and the typed constraint are computed on each read rather
 * than cached, so they follow the stored id and name.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs.RationTemplate
{
    public class NutrientSelectionFeedingSheetValue : BlobValue
    {
        private int _nutrientId;
        private bool _show;
        private string _feedingSheetNutrientConstraintName;

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // Two rows for the same nutrient with different constraint names get different
                // keys; a null name goes into the key as null and is not replaced by the default
                // constraint the typed getter falls back to.
                return OverwritableObject.CreateDomainKey((object)this.NutrientId, (object)this.BestmixFeedingSheetNutrientConstraintName);
            }
        }

        [DomainKeyField(1)]
        [FieldToken("Field_Nutrient")]
        [JsonProperty("Id")]
        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        public int NutrientId
        {
            get
            {
                return this._nutrientId;
            }
            set
            {
                if (this._nutrientId != value)
                {
                    this._nutrientId = value;
                    // Nutrient and EntityId are both computed from the id, so their notices go out
                    // along with DomainKey and the id's own.
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("Nutrient");
                    this.NotifyOfPropertyChange("EntityId");
                    this.NotifyOfPropertyChange("NutrientId");
                }
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient
        {
            get
            {
                return this.GetListObject<ListNutrient>(new int?(this.NutrientId), true);
            }
        }

        [JsonIgnore]
        public int EntityId
        {
            get
            {
                return this.NutrientId;
            }
        }

        [JsonProperty("Show")]
        [DatabaseField]
        [FieldToken("Field_Default")]
        public bool Show
        {
            get
            {
                return this._show;
            }
            set
            {
                if (this._show != value)
                {
                    this._show = value;
                    this.NotifyOfPropertyChange("Show");
                }
            }
        }

        [DomainKeyField(2)]
        [FieldToken("Field_FeedingSheetNutrientConstraint")]
        [JsonProperty("FSC")]
        [DatabaseField]
        public string BestmixFeedingSheetNutrientConstraintName
        {
            get
            {
                return this._feedingSheetNutrientConstraintName;
            }
            set
            {
                if (!string.Equals(this._feedingSheetNutrientConstraintName, value, StringComparison.Ordinal))
                {
                    this._feedingSheetNutrientConstraintName = value;
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("BestmixFeedingSheetNutrientConstraint");
                    this.NotifyOfPropertyChange("BestmixFeedingSheetNutrientConstraintName");
                }
            }
        }

        [JsonIgnore]
        [FieldToken("Field_FeedingSheetNutrientConstraint")]
        public BestmixFeedingSheetNutrientConstraint BestmixFeedingSheetNutrientConstraint
        {
            get
            {
                // A null name reads as TargetPriority1, so a fresh row shows that constraint
                // without storing any name.
                if (this.BestmixFeedingSheetNutrientConstraintName != null)
                    return BestmixFeedingSheetNutrientConstraint.GetByName(this.BestmixFeedingSheetNutrientConstraintName);
                return BestmixFeedingSheetNutrientConstraint.TargetPriority1;
            }
            set
            {
                // The comparison runs against the getter, default included: with the name null,
                // assigning TargetPriority1 returns here and the name stays null, while assigning
                // null to a row holding another constraint stores a null name that then reads back
                // as TargetPriority1.
                if (object.Equals((object)this.BestmixFeedingSheetNutrientConstraint, (object)value))
                    return;
                // This goes through the name setter, which already raises DomainKey and this
                // property's notice when the name changes; the next line raises this property's
                // notice a second time.
                this.BestmixFeedingSheetNutrientConstraintName = value?.Name;
                this.NotifyOfPropertyChange("BestmixFeedingSheetNutrientConstraint");
            }
        }

        public override string ToString()
        {
            // The display text comes from the nutrient list object, which is looked up by id on
            // each call.
            return this.Nutrient.DisplayValue;
        }
    }
}
