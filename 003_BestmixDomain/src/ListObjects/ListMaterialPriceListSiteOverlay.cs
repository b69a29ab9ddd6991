/*
 * Holds a site-specific price list overlay. Its security key comes from the site id. Its relation
 * text is the site domain type name followed by the site, or by the blocked token when the site
 * does not resolve.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
	public sealed class ListMaterialPriceListSiteOverlay : ListMaterialPriceListOverlay<MaterialPriceListSiteOverlay>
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
				return Site == null
					? ((NorrorelDomainType)BestmixDomainType.Site).DisplayValue + " - " + NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue
					: ((NorrorelDomainType)BestmixDomainType.Site).DisplayValue + " - " + Site.DisplayValue;
			}
		}

		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(SiteId);
	}
}
