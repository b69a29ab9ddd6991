/*
 * Holds the production settings of one product at one site: availability, threshold and capacity
 * with visual counterparts, rounding factors and scale kept as strings, dosing order and bin. Its
 * DomainKey is built from ProductId and SiteId only, and its SecurityKey from SiteId alone, so
 * Code plays no part in identity or access. Display strings are composed from the Product and Site
 * objects, which are resolved from their ids on each read. Setters skip unchanged values and then
 * notify the property plus every key or display string derived from it. Creator and modifier names
 * are found by looking up a ListUser by domain key and fall back to the raw stored value when no
 * user is found.
 */
using System;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// List version of <see cref="ProductProductionProperty"/>
    /// See <see cref="ProductProductionProperty"/> for documentation.
    /// </summary>
    public sealed class ListProductProductionProperty : ListObject<ProductProductionProperty>, INeverCache
    {
        private string code;
        private int productId;
        private int siteId;
        private bool isAvailable;
        private double? threshold;
        private double? visualThreshold;
        private double? capacity;
        private double? visualCapacity;
        private string roundingFactor;
        private string visualRoundingFactor;
        private string scale;
        private int? dosingOrder;
        private int? bin;

        /// <summary>
        /// Code is kept and notified like the other fields but is not used by DomainKey,
        /// DisplayValue or SecurityKey.
        /// </summary>
        public string Code
        {
            get { return code; }
            set
            {
                // Ordinal comparison: "a" and "A" count as different codes; null over null raises
                // no notification.
                if (string.Equals(code, value, StringComparison.Ordinal)) return;
                code = value;
                NotifyOfPropertyChange(() => Code);
            }
        }

        /// <summary>
        /// See <see cref="ProductProductionProperty.DisplayValue"/>
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{Product?.Code} - {Product?.DescriptionOrNoDescription} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}";

        /// <summary>
        /// See <see cref="ProductProductionProperty.DomainKey"/>
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ProductId, SiteId);

        /// <summary>
        /// See <see cref="ProductProductionProperty.SecurityKey"/>
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(SiteId);

        /// <summary>
        /// See <see cref="ProductProductionProperty.ProductId"/>
        /// </summary>
        public int ProductId
        {
            get { return productId; }
            set
            {
                // Unchanged product id returns early so no key or display notifications fire.
                if (productId == value) return;
                productId = value;
                // ProductId is one half of DomainKey and drives Product, whose Code and
                // description feed DisplayValue, so all of these are notified. For product "P1"
                // described as "Wheat" at a site described as "North", DisplayValue reads "P1 -
                // Wheat - " then the translated site label and " North"; if the product cannot be
                // resolved, the null-conditional gives empty text and the string starts with " -
                // ".
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Product);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => DisplayValueAsRelation);
                NotifyOfPropertyChange(() => ProductId);
            }
        }

        /// <summary>
        /// See <see cref="ProductProductionProperty.Product"/>
        /// </summary>
        [JsonIgnore]
        public ListProduct Product => GetListObject<ListProduct>(ProductId);

        /// <summary>
        /// See <see cref="ProductProductionProperty.SiteId"/>
        /// </summary>
        public int SiteId
        {
            get { return siteId; }
            set
            {
                // Unchanged site id returns early, avoiding a burst of six notifications.
                if (siteId == value) return;
                siteId = value;
                // SiteId is part of DomainKey and the sole input of SecurityKey, so both are
                // notified along with the resolved Site.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => Site);
                // Both display strings read Site, so they are notified before SiteId itself.
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => DisplayValueAsRelation);
                NotifyOfPropertyChange(() => SiteId);
            }
        }

        /// <summary>
        /// See <see cref="ProductProductionProperty.Site"/>
        /// </summary>
        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        /// <summary>
        /// See <see cref="ProductProductionProperty.IsAvailable"/>
        /// </summary>
        public bool IsAvailable
        {
            get { return isAvailable; }
            set
            {
                // Availability is a plain flag with no dependent properties, so only IsAvailable
                // is notified.
                if (isAvailable == value) return;
                isAvailable = value;
                NotifyOfPropertyChange(() => IsAvailable);
            }
        }

        /// <summary>
        /// See <see cref="ProductProductionProperty.Threshold"/>
        /// </summary>
        public double? Threshold
        {
            get { return threshold; }
            set
            {
                // Nullable.Equals uses double equality, so two NaN values count as equal and raise
                // nothing, while null and 0.0 differ.
                if (Nullable.Equals(threshold, value)) return;
                threshold = value;
                NotifyOfPropertyChange(() => Threshold);
            }
        }

        /// <summary>
        /// See <see cref="ProductProductionProperty.VisualThreshold"/>
        /// </summary>
        public double? VisualThreshold
        {
            get { return visualThreshold; }
            set
            {
                // The visual threshold is stored and notified independently of Threshold; setting
                // one does not change the other.
                if (Nullable.Equals(visualThreshold, value)) return;
                visualThreshold = value;
                NotifyOfPropertyChange(() => VisualThreshold);
            }
        }

        /// <summary>
        /// See <see cref="ProductProductionProperty.Capacity"/>
        /// </summary>
        public double? Capacity
        {
            get { return capacity; }
            set
            {
                // Capacity follows the same nullable comparison as Threshold and notifies only
                // itself.
                if (Nullable.Equals(capacity, value)) return;
                capacity = value;
                NotifyOfPropertyChange(() => Capacity);
            }
        }

        /// <summary>
        /// See <see cref="ProductProductionProperty.VisualCapacity"/>
        /// </summary>
        public double? VisualCapacity
        {
            get { return visualCapacity; }
            set
            {
                // VisualCapacity is independent of Capacity and notifies only itself.
                if (Nullable.Equals(visualCapacity, value)) return;
                visualCapacity = value;
                NotifyOfPropertyChange(() => VisualCapacity);
            }
        }

        /// <summary>
        /// See <see cref="ProductProductionProperty.RoundingFactor"/>
        /// </summary>
        public string RoundingFactor
        {
            get { return roundingFactor; }
            set
            {
                // The rounding factor is kept as a string, so "0.5" and "0.50" are distinct values
                // and each assignment between them raises a notification.
                if (string.Equals(roundingFactor, value, StringComparison.Ordinal)) return;
                roundingFactor = value;
                NotifyOfPropertyChange(() => RoundingFactor);
            }
        }

        /// <summary>
        /// See <see cref="ProductProductionProperty.VisualRoundingFactor"/>
        /// </summary>
        public string VisualRoundingFactor
        {
            get { return visualRoundingFactor; }
            set
            {
                // VisualRoundingFactor uses the same ordinal string rule as RoundingFactor.
                if (string.Equals(visualRoundingFactor, value, StringComparison.Ordinal)) return;
                visualRoundingFactor = value;
                NotifyOfPropertyChange(() => VisualRoundingFactor);
            }
        }

        /// <summary>
        /// See <see cref="ProductProductionProperty.Scale"/>
        /// </summary>
        public string Scale
        {
            get { return scale; }
            set
            {
                // Scale is held as free text and compared ordinally.
                if (string.Equals(scale, value, StringComparison.Ordinal)) return;
                scale = value;
                NotifyOfPropertyChange(() => Scale);
            }
        }
        
        /// <summary>
        /// See <see cref="ProductProductionProperty.DosingOrder"/>
        /// </summary>
        public int? DosingOrder
        {
            get { return dosingOrder; }
            set
            {
                // A null dosing order is distinct from 0 under Nullable.Equals.
                if (Nullable.Equals(dosingOrder, value)) return;
                dosingOrder = value;
                NotifyOfPropertyChange(() => DosingOrder);
            }
        }

        /// <summary>
        /// See <see cref="ProductProductionProperty.Bin"/>
        /// </summary>
        public int? Bin
        {
            get { return bin; }
            set
            {
                // Bin follows the same nullable rule and has no dependent properties.
                if (Nullable.Equals(bin, value)) return;
                bin = value;
                NotifyOfPropertyChange(() => Bin);
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        public override string DisplayValueAsRelation
        {
            get
            {
                // When no site is resolved the relation text is empty; otherwise it is the site
                // domain type's display value, " - ", then the site's own display value.
                return Site != null 
                    ? $"{BestmixDomainType.Site.DisplayValue} - {Site.DisplayValue}" 
                    : string.Empty;
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(OverwritableObject.CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;
        
        /// <inheritdoc />
        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(OverwritableObject.CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
    }
}
