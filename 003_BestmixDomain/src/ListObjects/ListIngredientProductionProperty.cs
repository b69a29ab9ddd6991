/*
 * Holds the production settings of one ingredient at one site: thresholds, capacities, rounding
 * factors, scale, dosing order, bin and dosing place. The ingredient, site and dosing place are
 * not stored; they are looked up through GetListObject from the stored ids each time they are
 * read. Every setter returns early when the value is unchanged. Otherwise it raises change
 * notifications for the derived members that read the field, and then for the property itself. The
 * members that are computed from other values carry JsonIgnore, so only the ids and plain values
 * go into JSON.
 */
using System;
using Newtonsoft.Json;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.ListObjects
{
    [Serializable]
    public sealed class ListIngredientProductionProperty : ListObject<IngredientProductionProperty>, INeverCache
    {
        private string code;
        [JsonIgnore]
        public override string DisplayValue => $"{Ingredient?.Code} - {Ingredient?.DescriptionOrNoDescription} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}";
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(IngredientId, SiteId);
        public string Code
        {
            get { return code; }
            set
            {
                // string.Equals here is ordinal and case-sensitive, and it treats null equal to
                // null. Re-assigning the same text or null raises no notification, but changing
                // the case of the text does.
                if (string.Equals(code, value)) return;
                code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }
        private int ingredientId;
        public int IngredientId
        {
            get { return ingredientId; }
            set
            {
                if (ingredientId == value) return;
                ingredientId = value;
                // These names are notified before IngredientId itself, so listeners see the key
                // and the display values refresh for the new id. Adding a member that reads
                // IngredientId means adding it to this list.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DisplayValueAsRelation));
                NotifyOfPropertyChange(nameof(IngredientId));
            }
        }
        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(SiteId);
        private int siteId;
        public int SiteId
        {
            get { return siteId; }
            set
            {
                if (siteId == value) return;
                siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DisplayValueAsRelation));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }
        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);
        private bool isAvailable;
        public bool IsAvailable
        {
            get { return isAvailable; }
            set
            {
                if (isAvailable == value) return;
                isAvailable = value;
                NotifyOfPropertyChange(nameof(IsAvailable));
            }
        }
        private double? threshold;
        public double? Threshold
        {
            get { return threshold; }
            set
            {
                // Nullable.Equals counts two nulls as equal and null against any value as
                // different. So going from null to 0 raises a notification, while null to null
                // does not.
                if (Nullable.Equals(threshold, value)) return;
                threshold = value;
                NotifyOfPropertyChange(nameof(Threshold));
            }
        }
        private double? visualThreshold;
        public double? VisualThreshold
        {
            get { return visualThreshold; }
            set
            {
                if (Nullable.Equals(visualThreshold, value)) return;
                visualThreshold = value;
                NotifyOfPropertyChange(nameof(VisualThreshold));
            }
        }
        private double? capacity;
        public double? Capacity
        {
            get { return capacity; }
            set
            {
                if (Nullable.Equals(capacity, value)) return;
                capacity = value;
                NotifyOfPropertyChange(nameof(Capacity));
            }
        }
        private double? visualCapacity;
        public double? VisualCapacity
        {
            get { return visualCapacity; }
            set
            {
                if (Nullable.Equals(visualCapacity, value)) return;
                visualCapacity = value;
                NotifyOfPropertyChange(nameof(VisualCapacity));
            }
        }
        /// <summary>
        /// Rounding factors are kept as text and compared ordinally, so "0.5" and "0.50" count as
        /// different values and trigger a notification.
        /// </summary>
        private string roundingFactor;
        public string RoundingFactor
        {
            get { return roundingFactor; }
            set
            {
                if (string.Equals(roundingFactor, value)) return;
                roundingFactor = value;
                NotifyOfPropertyChange(nameof(RoundingFactor));
            }
        }
        private string visualRoundingFactor;
        public string VisualRoundingFactor
        {
            get { return visualRoundingFactor; }
            set
            {
                if (string.Equals(visualRoundingFactor, value)) return;
                visualRoundingFactor = value;
                NotifyOfPropertyChange(nameof(VisualRoundingFactor));
            }
        }
        private string scale;
        public string Scale
        {
            get { return scale; }
            set
            {
                if (string.Equals(scale, value)) return;
                scale = value;
                NotifyOfPropertyChange(nameof(Scale));
            }
        }
        private int? dosingOrder;
        public int? DosingOrder
        {
            get { return dosingOrder; }
            set
            {
                if (Nullable.Equals(dosingOrder, value)) return;
                dosingOrder = value;
                NotifyOfPropertyChange(nameof(DosingOrder));
            }
        }
        private int? bin;
        public int? Bin
        {
            get { return bin; }
            set
            {
                if (Nullable.Equals(bin, value)) return;
                bin = value;
                NotifyOfPropertyChange(nameof(Bin));
            }
        }
        private int? dosingPlaceId;
        public int? DosingPlaceId
        {
            get { return dosingPlaceId; }
            set
            {
                if (Nullable.Equals(dosingPlaceId, value)) return;
                dosingPlaceId = value;
                // DosingPlace is derived from this id, so it is notified first, ahead of the id
                // itself.
                NotifyOfPropertyChange(nameof(DosingPlace));
                NotifyOfPropertyChange(nameof(DosingPlaceId));
            }
        }
        [JsonIgnore]
        public ListDosingPlace DosingPlace => GetListObject<ListDosingPlace>(DosingPlaceId);
        #region displayProperties
        [JsonIgnore]
        public override string DisplayValueAsRelation => Site == null ? string.Empty : $"{BestmixDomainType.Site.DisplayValue} - {Site.DisplayValue}";
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;
        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
        #endregion
    }
}
