/*
 * Specialises the price list overlay for site-specific prices, so security is checked on the site
 * id alone rather than on the customer.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListIngredientPricelistSiteOverlay : ListIngredientPricelistOverlay<IngredientPricelistSiteOverlay>
    {
        /// <summary>
        /// A blocked item shows only the blocked text. When the site cannot be resolved, the site
        /// type name is followed by the blocked text instead of the site.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValueAsRelation => BlockedBySecurity ? NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue : Site != null ? BestmixDomainType.Site.DisplayValue + " - " + Site.DisplayValue : BestmixDomainType.Site.DisplayValue + " - " + NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue;
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(SiteId);
    }
}
