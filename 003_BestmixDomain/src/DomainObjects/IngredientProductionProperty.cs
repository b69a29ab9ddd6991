/*
 * Holds the production settings of one ingredient at one site. The domain key combines
 * IngredientId and SiteId, and the security key is built from SiteId alone. Every setter ignores
 * unchanged values and then notifies both the property and every computed property that reads it.
 * Ingredient, Site and DosingPlace are looked up from their ids through GetListObject on each
 * read, so they follow id changes without any cached state. Most stored values are paired with a
 * Visual counterpart that carries no DatabaseField attribute, and OriginalSiteId is tracked
 * separately from SiteId.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class IngredientProductionProperty : DomainObject, IHasProductionProperties, IHasReasonForChange, IHasSiteIdAndOriginalSiteId
    {
        private int _idIngredient;
        private int _idSite;
        private int _originalSiteId;
        private bool _isAvailable;
        private double? _threshold;
        private double? _visualThreshold;
        private double? _capacity;
        private double? _visualCapacity;
        private string _roundingFactor;
        private string _visualRoundingFactor;
        private string _scale;
        private int? _dosingOrder;
        private int? _dosingPlaceId;
        private int? _bin;
        private string _reasonForChange;

        [JsonIgnore]
        public override string DomainKey
        {
            // Built in the same order as the DomainKeyField indexes: ingredient first, then site.
            get { return CreateDomainKey(IngredientId, SiteId); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(SiteId); }
        }

        [ProtectedField]
        [DomainKeyField(1)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Ingredient))]
        public int IngredientId
        {
            get { return _idIngredient; }
            set
            {
                if (_idIngredient == value) return;

                _idIngredient = value;
                // DomainKey, Ingredient and DisplayValue are all derived from IngredientId, so
                // each is announced before the id itself.
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(Ingredient));
                this.NotifyOfPropertyChange(nameof(DisplayValue));
                this.NotifyOfPropertyChange(nameof(IngredientId));
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Ingredient))]
        public ListIngredient Ingredient { get { return GetListObject<ListIngredient>(IngredientId, true); } }

        [ProtectedField]
        [DomainKeyField(2)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public int SiteId
        {
            get { return _idSite; }
            set
            {
                if (_idSite == value) return;

                _idSite = value;
                // SiteId feeds both keys, the Site lookup and DisplayValue, so all four are
                // notified.
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(SecurityKey));
                this.NotifyOfPropertyChange(nameof(Site));
                this.NotifyOfPropertyChange(nameof(DisplayValue));
                this.NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        [AlwaysAvailableField]
        public ListSite Site { get { return GetListObject<ListSite>(SiteId, true); } }

        /// <summary>
        /// Carries no attributes and its setter notifies only itself, so changing it leaves SiteId,
        /// the keys and DisplayValue untouched.
        /// </summary>
        public int OriginalSiteId
        {
            get { return _originalSiteId; }
            set
            {
                if (_originalSiteId == value) return;

                _originalSiteId = value;
                this.NotifyOfPropertyChange(nameof(OriginalSiteId));
            }
        }



        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // For an ingredient coded A1 with description Maize, the result reads "A1 - Maize
                // - " followed by the translated site token, a space and the site description.
                // Site is read with ?. and String.Format renders a null argument as empty text, so
                // a missing site leaves only the token.
                return String.Format("{0} - {1} - {2} {3}",
                    Ingredient.Code,
                    Ingredient.DescriptionOrNoDescription,
                    BestmixToken.Field_Site.TokenTranslatedValue,Site?.DescriptionOrNoDescription);
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Available))]
        public bool IsAvailable
        {
            get { return _isAvailable; }
            set
            {
                if (_isAvailable == value) return;

                _isAvailable = value;
                this.NotifyOfPropertyChange(nameof(IsAvailable));
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Threshold))]
        public double? Threshold
        {
            get { return _threshold; }
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a number as
                // different, so clearing a value still raises a notification.
                if (Nullable.Equals(_threshold, value)) return;

                _threshold = value;
                this.NotifyOfPropertyChange(nameof(Threshold));
            }
        }

        /// <summary>
        /// Has no DatabaseField attribute, so it is not marked like Threshold even though both are
        /// nullable doubles.
        /// </summary>
        [AlwaysAvailableField]
        public double? VisualThreshold
        {
            get { return _visualThreshold; }
            set
            {
                if (Nullable.Equals(_visualThreshold, value)) return;

                _visualThreshold = value;
                this.NotifyOfPropertyChange(nameof(VisualThreshold));
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Capacity))]
        public double? Capacity
        {
            get { return _capacity; }
            set
            {
                if (Nullable.Equals(_capacity, value)) return;

                _capacity = value;
                this.NotifyOfPropertyChange(nameof(Capacity));
            }
        }

        /// <summary>
        /// Unlike VisualThreshold, this property carries no attributes at all.
        /// </summary>
        public double? VisualCapacity
        {
            get { return _visualCapacity; }
            set
            {
                if (Nullable.Equals(_visualCapacity, value)) return;

                _visualCapacity = value;
                this.NotifyOfPropertyChange(nameof(VisualCapacity));
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_RoundingFactor))]
        public string RoundingFactor
        {
            get { return _roundingFactor; }
            set
            {
                // string.Equals here is ordinal and case-sensitive, so changing only the letter
                // case counts as a change and notifies.
                if (string.Equals(_roundingFactor, value)) return;

                _roundingFactor = value;
                this.NotifyOfPropertyChange(nameof(RoundingFactor));
            }
        }

        [AlwaysAvailableField]
        public string VisualRoundingFactor
        {
            get { return _visualRoundingFactor; }
            set
            {
                if (string.Equals(_visualRoundingFactor, value)) return;

                _visualRoundingFactor = value;
                this.NotifyOfPropertyChange(nameof(VisualRoundingFactor));
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Scale))]
        public string Scale
        {
            get { return _scale; }
            set
            {
                if (string.Equals(_scale, value)) return;

                _scale = value;
                this.NotifyOfPropertyChange(nameof(Scale));
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_DosingOrder))]
        public int? DosingOrder
        {
            get { return _dosingOrder; }
            set
            {
                // Lifted equality on int? makes null equal to null and null unequal to any number,
                // including zero.
                if (_dosingOrder == value) return;

                _dosingOrder = value;
                this.NotifyOfPropertyChange(nameof(DosingOrder));
            }
        }

        /// <summary>
        /// Marked protected and database-backed but has no field token, unlike the other stored
        /// settings.
        /// </summary>
        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        public int? DosingPlaceId
        {
            get { return _dosingPlaceId; }
            set
            {
                if (_dosingPlaceId == value) return;

                _dosingPlaceId = value;

                // DosingPlace is resolved from this id, so it is notified before the id.
                this.NotifyOfPropertyChange(nameof(DosingPlace));
                this.NotifyOfPropertyChange(nameof(DosingPlaceId));
            }
        }

        [JsonIgnore]
        public ListDosingPlace DosingPlace
        {
            // The nullable id is passed straight through to the lookup.
            get { return GetListObject<ListDosingPlace>(DosingPlaceId, true); }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Bin))]
        public int? Bin
        {
            get { return _bin; }
            set
            {
                if (_bin == value) return;

                _bin = value;
                this.NotifyOfPropertyChange(nameof(Bin));
            }
        }

        /// <summary>
        /// Stored in the database but not marked AlwaysAvailableField, unlike the production
        /// settings above it.
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ReasonForChange))]
        public string ReasonForChange
        {
            get { return _reasonForChange; }
            set
            {
                if (string.Equals(_reasonForChange, value)) return;

                _reasonForChange = value;
                this.NotifyOfPropertyChange(nameof(ReasonForChange));
            }
        }
    }
}
