/*
 * Represents a per-customer overlay of an ingredient. Its relation text and its security key
 * depend only on the customer.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListIngredientCustomerOverlay : ListIngredientOverlay<IngredientCustomerOverlay>
    {
        [JsonIgnore]
        public override string DisplayValueAsRelation => !BlockedBySecurity
                                                     ? Customer != null
                                                           ? BestmixDomainType.Customer.DisplayValue + " - " + Customer.DisplayValue
                                                           : BestmixDomainType.Customer.DisplayValue + " - " + NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue
                                                     : NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue;

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(CustomerId);
    }
}
