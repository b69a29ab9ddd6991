/*
 * Holds a customer-specific price list overlay. Its security key comes from the customer id. Its
 * relation text is the customer domain type name followed by the customer, or by the blocked token
 * when the customer does not resolve.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
	public sealed class ListMaterialPriceListCustomerOverlay : ListMaterialPriceListOverlay<MaterialPriceListCustomerOverlay>
	{
		[JsonIgnore]
		public override string DisplayValueAsRelation
		{
			get
			{
				// A blocked entry shows only the blocked token, without the type name.
				if (BlockedBySecurity)
				{
					return NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue;
				}
				return Customer == null
					? ((NorrorelDomainType)BestmixDomainType.Customer).DisplayValue + " - " + NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue
					: ((NorrorelDomainType)BestmixDomainType.Customer).DisplayValue + " - " + Customer.DisplayValue;
			}
		}

		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(CustomerId);

	}
}
