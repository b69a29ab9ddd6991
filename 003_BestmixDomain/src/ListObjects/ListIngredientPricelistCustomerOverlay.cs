/*
 * Specialises the price list overlay for customer-specific prices, so security is checked on the
 * customer id alone.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListIngredientPricelistCustomerOverlay : ListIngredientPricelistOverlay<IngredientPricelistCustomerOverlay>
    {
        /// <summary>
        /// A blocked item shows only the blocked text. When the customer cannot be resolved, the
        /// customer type name is followed by the blocked text instead of the customer.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValueAsRelation => BlockedBySecurity ? NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue : Customer != null ? BestmixDomainType.Customer.DisplayValue + " - " + Customer.DisplayValue : BestmixDomainType.Customer.DisplayValue + " - " + NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue;
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(CustomerId);
    }
}
