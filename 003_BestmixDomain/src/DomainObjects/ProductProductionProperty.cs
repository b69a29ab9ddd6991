/*
 * Holds one product's production settings at one site: an availability flag, threshold, capacity,
 * rounding factor, scale, dosing order, bin and a reason for change. The record is identified by
 * the product id and site id together, and these also make up the domain key, while the site id
 * alone feeds the security key. Each setter compares the new value with the stored one and returns
 * early when nothing changed. Otherwise it stores the value and raises change notifications,
 * including for the computed properties that read the changed field. Product and site are looked
 * up as list objects from their ids on each read, not stored.
 */
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// Change notification and list-object lookup come from DomainObject; the keys and display text
    /// are computed on read, so the setters must announce them by name when an input changes.
    /// </summary>
    public sealed class ProductProductionProperty : DomainObject, IHasProductionProperties, IHasReasonForChange, IHasSiteIdAndOriginalSiteId
    {
        #region Public properties

        /// <summary>
        /// Built from ProductId then SiteId, in the same order as DomainKeyField 1 and 2, so the
        /// same product at two sites yields two distinct keys.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ProductId,SiteId);

        /// <summary>
        /// Depends only on SiteId, which is why the SiteId setter raises a change for it and the
        /// ProductId setter does not.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(SiteId);

        private int _productId;

        /// <summary>
        /// Marked as a foreign key to Product with the Delete action and as the first part of the
        /// domain key; SiteId carries no foreign key attribute.
        /// </summary>
        [ProtectedField]
        [ForeignKeyId(nameof(Product), NorrorelForeignKeyDeleteAction.Delete)]
        [DomainKeyField(1)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Product))]
        public int ProductId
        {
            get => (_productId);
            set
            {
                // Assigning the current id returns before any notification, so no events are
                // raised.
                if (_productId == value)
                    return;

                _productId = value;
                // DomainKey, Product and DisplayValue all read _productId, so they are announced
                // together with ProductId; any new property derived from the id must be added
                // here.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Product));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ProductId));
            }
        }
        
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Product))]
        public ListProduct Product => GetListObject<ListProduct>(_productId, true);
        private int _siteId;
        [ProtectedField]
        [DomainKeyField(2)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public int SiteId
        {
            get => (_siteId);
            set
            {
                if (_siteId == value)
                    return;

                _siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                // The security key, Site and DisplayValue also derive from the site id, so all of
                // them are announced when it changes.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        [AlwaysAvailableField]
        public ListSite Site => GetListObject<ListSite>(_siteId, true);

        private int _originalSiteId;
        /// <summary>
        /// Unlike SiteId it has no DatabaseField or other field attributes, and its setter
        /// announces only itself because no other property here reads it.
        /// </summary>
        public int OriginalSiteId
        {
            get => (_originalSiteId);
            set
            {
                if (_originalSiteId == value)
                    return;

                _originalSiteId = value;
                NotifyOfPropertyChange(nameof(OriginalSiteId));
            }
        }
        
        /// <summary>
        /// Product and Site both use ?., so a product id that resolves to nothing shows a blank.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{this.Product?.Code} - {this.Product?.DescriptionOrNoDescription} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}";

        private bool _isAvailable;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Available))]
        public bool IsAvailable
        {
            get => (_isAvailable);
            set
            {
                if (_isAvailable == value)
                    return;

                _isAvailable = value;
                NotifyOfPropertyChange(nameof(IsAvailable));
            }
        }

        private double? _threshold;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Threshold))]
        public double? Threshold
        {
            get => (_threshold);
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus 0 as different, so
                // clearing a threshold of 0 to null raises a change.
                if (Nullable.Equals(_threshold, value))
                    return;

                _threshold = value;
                NotifyOfPropertyChange(nameof(Threshold));
            }
        }

        private double? _visualThreshold;
        /// <summary>
        /// The Visual values have no DatabaseField attribute, unlike Threshold, Capacity and
        /// RoundingFactor, and VisualCapacity also lacks AlwaysAvailableField.
        /// </summary>
        [AlwaysAvailableField]
        public double? VisualThreshold
        {
            get => (_visualThreshold);
            set
            {
                if (_visualThreshold == value)
                    return;

                _visualThreshold = value;
                NotifyOfPropertyChange(nameof(VisualThreshold));
            }
        }

        private double? _capacity;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Capacity))]
        public double? Capacity
        {
            get => (_capacity);
            set
            {
                if (Nullable.Equals(_capacity, value))
                    return;

                _capacity = value;
                NotifyOfPropertyChange(nameof(Capacity));
            }
        }

        private double? _visualCapacity;
        public double? VisualCapacity
        {
            get => (_visualCapacity);
            set
            {
                if (_visualCapacity == value)
                    return;

                _visualCapacity = value;
                NotifyOfPropertyChange(nameof(VisualCapacity));
            }
        }


        private string _roundingFactor;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_RoundingFactor))]
        public string RoundingFactor
        {
            get => (_roundingFactor);
            set
            {
                // Compared ordinally, so "0.5" against "0,5" or a change only in letter case
                // counts as a change, and null differs from an empty string.
                if (String.Equals(_roundingFactor, value, StringComparison.Ordinal))
                    return;

                _roundingFactor = value;
                NotifyOfPropertyChange(nameof(RoundingFactor));
            }
        }

        private string _visualRoundingFactor;
        [AlwaysAvailableField]
        public string VisualRoundingFactor
        {
            get => (_visualRoundingFactor);
            set
            {
                if (String.Equals(_visualRoundingFactor, value, StringComparison.Ordinal))
                    return;

                _visualRoundingFactor = value;
                NotifyOfPropertyChange(nameof(VisualRoundingFactor));
            }
        }

        private string _scale;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Scale))]
        public string Scale
        {
            get => (_scale);
            set
            {
                if (String.Equals(_scale, value, StringComparison.Ordinal))
                    return;

                _scale = value;
                NotifyOfPropertyChange(nameof(Scale));
            }
        }

        private int? _dosingOrder;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_DosingOrder))]
        public int? DosingOrder
        {
            get => (_dosingOrder);
            set
            {
                // The lifted == treats null to null as no change but null to 0 as a change; Bin
                // follows the same rule.
                if (_dosingOrder == value)
                    return;

                _dosingOrder = value;
                NotifyOfPropertyChange(nameof(DosingOrder));
            }
        }

        private int? _bin;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Bin))]
        public int? Bin
        {
            get => (_bin);
            set
            {
                if (_bin == value)
                    return;

                _bin = value;
                NotifyOfPropertyChange(nameof(Bin));
            }
        }

        private string _reasonForChange;
        /// <summary>
        /// Persisted like the settings above but without AlwaysAvailableField.
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ReasonForChange))]
        public string ReasonForChange
        {
            get => (_reasonForChange);
            set
            {
                if (String.Equals(_reasonForChange, value, StringComparison.Ordinal))
                    return;

                _reasonForChange = value;
                NotifyOfPropertyChange(nameof(ReasonForChange));
            }
        }

        #endregion Public properties
    }
}
