/*
 * Represents one ingredient-site origin record in list form, identified by ingredient, site and
 * customer ids. It differs from the customer-origin variant in scoping access by site and in
 * labelling with the site instead of the customer. Setters change state only on a new value and
 * then notify every derived property that reads the changed id, so key, security scope, label and
 * resolved objects stay consistent in bound views.
 */
namespace Bestmix.Domain.ListObjects.Ingredients
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.ListObjects;
    using Bestmix.Domain.NorrorelEnums;
    using Norrorel.Framework.Core;
    using Bestmix.Domain.DomainObjects.Ingredients;
    using Bestmix.Domain.TranslateTokens;
    using Newtonsoft.Json;
    
    public class ListIngredientSiteOrigin : ListObject<IngredientSiteOrigin>
    {
        /// <summary>
        /// All three ids form DomainKey, so a record is unique per ingredient, site and customer
        /// combination.
        /// </summary>
        private int ingredientId;
        private int siteId;
        private int customerId;
        
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(IngredientId, SiteId, CustomerId);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(SiteId);
        
        [JsonIgnore]
        public override string DisplayValue => this.Ingredient?.Code + " - " + Ingredient?.DescriptionOrNoDescription + " - " + BestmixToken.Field_Site.TokenTranslatedValue + " " + this.Site?.DescriptionOrNoDescription;
        [JsonIgnore]
        public override NorrorelImage Image => BestmixImage.SiteAnalysis;
        
        public int IngredientId { get => this.ingredientId;
            set
            {
                // Assigning the current value returns without raising any notification.
                if (this.ingredientId != value)
                {
                    this.ingredientId = value;
                    this.NotifyOfPropertyChange (nameof(DomainKey));
                    this.NotifyOfPropertyChange (nameof(Ingredient));
                    this.NotifyOfPropertyChange (nameof(DisplayValue));
                    this.NotifyOfPropertyChange (nameof(IngredientId));
                }
            }
        }
        [JsonIgnore]
        public ListIngredient Ingredient => this.GetListObject<ListIngredient>(this.IngredientId);
        
        public int SiteId { get => this.siteId;
            set
            {
                if (this.siteId != value)
                {
                    this.siteId = value;
                    this.NotifyOfPropertyChange (nameof(DomainKey));
                    // SecurityKey is raised because CreateSecurityKey reads SiteId; the label also
                    // shows the site, hence the DisplayValue notice below.
                    this.NotifyOfPropertyChange ("SecurityKey");
                    this.NotifyOfPropertyChange (nameof(Site));
                    this.NotifyOfPropertyChange (nameof(DisplayValue));
                    this.NotifyOfPropertyChange (nameof(SiteId));
                }
            }
        }
        [JsonIgnore]
        public ListSite Site => this.GetListObject<ListSite>(this.SiteId);
        
        public int CustomerId { get => this.customerId;
            set
            {
                // The label and security scope do not read the customer, so only the key, resolved
                // customer and id are announced.
                if (this.customerId != value)
                {
                    customerId = value;
                    this.NotifyOfPropertyChange (nameof(DomainKey));
                    this.NotifyOfPropertyChange (nameof(Customer));
                    this.NotifyOfPropertyChange (nameof(CustomerId));
                }
            }
        }
        [JsonIgnore]
        public ListCustomer Customer => this.GetListObject<ListCustomer>(this.CustomerId);
        
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(this.CreatedBy))?.Name ?? this.CreatedBy;
        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(this.ModifiedBy))?.Name ?? this.ModifiedBy;
    }
}
