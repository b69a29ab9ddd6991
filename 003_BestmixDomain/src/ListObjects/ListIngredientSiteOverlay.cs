/*
 * Site-scoped ingredient overlay whose security key and relation text come from its site.
 */
using System;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.ListObjects
{
    [Serializable]
    public sealed class ListIngredientSiteOverlay : ListIngredientOverlay<IngredientSiteOverlay>
    {
        /// <summary>
        /// Checks security first, then whether the site resolves. The text is the blocked token
        /// alone, or the site type label plus the blocked token, or the site type label plus the
        /// site's display value.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValueAsRelation => BlockedBySecurity 
            ? NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue 
            : Site == null ? $"{BestmixDomainType.Site.DisplayValue} - {NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue}" : $"{BestmixDomainType.Site.DisplayValue} - {Site.DisplayValue}";
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(SiteId);
    }
}
