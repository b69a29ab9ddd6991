/*
 * Filter clause that selects claims by id and tests a named property against an enum value with a
 * named operator. Its fields are stored under short JSON keys, and it reports its claim ids and
 * the Claim domain type through the entity-reference interface.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums
{
    public class ClaimValueFilter : IEntityReferenceFilterClause, IClaimValueFilter
    {
        [DatabaseField, JsonProperty("CID")]
        public List<int> ClaimIds { get; set; }

        [DatabaseField, JsonProperty("PN")]
        public string PropertyName { get; set; }

        [DatabaseField, JsonProperty("ON")]
        public string OperatorName { get; set; }

        [DatabaseField, JsonProperty("EV")]
        public string EnumValue { get; set; }

        public IEnumerable<int> GetEntityIds()
        {
            return ClaimIds;
        }

        public string GetDomainTypeName()
        {
            return BestmixDomainType.Claim.Name;
        }

        /// <summary>
        /// True only when there is at least one claim id and the property, operator and enum value
        /// are all non-blank. It is computed, so it is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsComplete => ClaimIds.IsNotNullOrEmpty() && PropertyName.IsNotNullOrWhiteSpace() && OperatorName.IsNotNullOrWhiteSpace() && EnumValue.IsNotNullOrWhiteSpace();
    }
}
