/*
 * Gives the list-level view of a price list overlay, which ties one ingredient price list to a
 * site and, optionally, a customer. The price list, site and customer ids form the domain key, and
 * the related objects are resolved on access through GetListObject. Setters raise notifications
 * for the key, the resolved object, the image and the display value derived from the changed id,
 * so bound views refresh. The concrete customer and site subclasses decide the security key and
 * the relation text.
 */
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
    public abstract class ListIngredientPricelistOverlay<TOverlay> : ListObject<TOverlay>, IOverlay, IHasCustomer, IHasCustomerId, IHasSite, IHasSiteId
        where TOverlay : IngredientPricelistOverlay
    {
        private int ingredientPricelistId;
        private int siteId;
        private int customerId;

        /// <summary>
        /// Starts with the linked price list's code and description, then the translated site label
        /// and site. The customer part is added only when CustomerId is not -1.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => IngredientPricelist.Code + " - " + IngredientPricelist.DescriptionOrNoDescription + " - " + TranslateTokens.BestmixToken.Field_Site.TokenTranslatedValue + " " + Site?.DescriptionOrNoDescription + (CustomerId == -1 ? "" : " - " + TranslateTokens.BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(IngredientPricelistId, SiteId, CustomerId);
        /// <summary>
        /// OverrideImage takes precedence. Otherwise a customer id of -1 selects the site price
        /// image and any other id selects the customer price image.
        /// </summary>
        [JsonIgnore]
        public override NorrorelImage Image => OverrideImage ?? (CustomerId == -1 ? (NorrorelImage)BestmixImage.SitePrice : (NorrorelImage)BestmixImage.CustomerPrice);

        public int IngredientPricelistId
        {
            get => ingredientPricelistId;
            set
            {
                // The early return avoids notifying bound views when the same id is assigned
                // again.
                if (ingredientPricelistId == value) return;
                ingredientPricelistId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }

        [JsonIgnore]
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId);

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
                // The customer id feeds DisplayValue, DomainKey and Image, so all three are
                // announced together with the resolved Customer.
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        /// <summary>
        /// Resolves the creator's display name through the user domain key and falls back to the
        /// stored CreatedBy text. ModifiedByUserName follows the same pattern.
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;
        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
    }
}
