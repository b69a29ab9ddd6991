/*
 * Gives the list-level view of an ingredient overlay, which attaches a dry-matter value and an
 * optional description to one ingredient for a site and, optionally, a customer. The ingredient,
 * site and customer ids together form the domain key. The related objects are not stored; they are
 * resolved on access through GetListObject. Each id setter raises change notifications for the
 * key, the resolved object and the display text built from that id, so bound views refresh. A
 * customer id of -1 leaves the customer out of the display text and selects the site image.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public abstract class ListIngredientOverlay<TOverlay> : ListObject<TOverlay>, IOverlay, IHasCustomer, IHasCustomerId, IHasSite, IHasSiteId
        where TOverlay : IngredientOverlay
    {
        private int ingredientId;
        private int siteId;
        private int customerId;
        private double? dryMatterValue;
        private string overlayDescription;

        /// <summary>
        /// The key combines the ingredient, site and customer ids, so overlays for the same
        /// ingredient and site are told apart only by customer.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(IngredientId, SiteId, CustomerId);

        /// <summary>
        /// Built from the code, then the overlay description (or the ingredient's description when
        /// that is null or whitespace), then the translated site label and site. The customer part
        /// is added only when CustomerId is not -1. Example: code A1, blank overlay description,
        /// ingredient description Wheat, site North and customer -1 give "A1 - Wheat - &lt;site
        /// label&gt; North".
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{Ingredient?.Code} - {(string.IsNullOrWhiteSpace(OverlayDescription) ? Ingredient?.DescriptionOrNoDescription : OverlayDescription)} - {TranslateTokens.BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}" + (CustomerId == -1 ? "" : " - " + TranslateTokens.BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);
        /// <summary>
        /// An explicitly set OverrideImage wins. Otherwise a customer id of -1 gives the site
        /// analysis image and any other id gives the customer analysis image.
        /// </summary>
        [JsonIgnore]
        public override NorrorelImage Image => OverrideImage ?? (CustomerId == -1 ? (NorrorelImage)BestmixImage.SiteAnalysis : (NorrorelImage)BestmixImage.CustomerAnalysis);

        public int IngredientId
        {
            get => ingredientId;
            set
            {
                // Returning on an unchanged value keeps the setter from raising notifications for
                // assignments that change nothing.
                if (ingredientId == value) return;
                ingredientId = value;
                // DomainKey, Ingredient and DisplayValue are all computed from this id, so each is
                // announced along with the id itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(IngredientId));
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

        public int SiteId
        {
            get => siteId;
            set
            {
                if (siteId == value) return;
                siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        public int CustomerId
        {
            get => customerId;
            set
            {
                if (customerId == value) return;
                customerId = value;
                // The customer id also drives Image, so unlike the other id setters this one
                // notifies Image as well.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        public double? DryMatterValue
        {
            get => dryMatterValue;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against any number as
                // different, so clearing or setting a value notifies exactly once.
                if (Nullable.Equals(dryMatterValue, value)) return;
                dryMatterValue = value;
                NotifyOfPropertyChange(nameof(DryMatterValue));
            }
        }

        public string OverlayDescription
        {
            get => overlayDescription;
            set
            {
                // Ordinal comparison means a change in letter case alone still counts as a change
                // and refreshes DisplayValue.
                if (string.Equals(overlayDescription, value, StringComparison.Ordinal)) return;
                overlayDescription = value;
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(OverlayDescription));
            }
        }

        /// <summary>
        /// Looks up the user whose domain key is built from the stored CreatedBy text, and falls
        /// back to that raw text when no user is found. ModifiedByUserName below works the same
        /// way.
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;
        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
    }
}
