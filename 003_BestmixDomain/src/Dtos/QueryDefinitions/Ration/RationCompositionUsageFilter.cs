/*
 * Describes a ration composition filter on how a material is used, naming the usage and its
 * operator rather than a numeric value. The referenced entity is the material: its id comes from
 * MaterialId and its domain type from MaterialTypeName.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ration
{
    public class RationCompositionUsageFilter : IRationCompositionFilterClause
    {
        [DatabaseField] [JsonProperty] public string MaterialTypeName { get; set; }

        [DatabaseField] [JsonProperty] public int? MaterialId { get; set; }

        [DatabaseField] [JsonProperty] public string UsageName { get; set; }

        [DatabaseField] [JsonProperty] public string UsageOperatorName { get; set; }

        [DatabaseField] [JsonProperty] public string RationCompositionTypeName { get; set; }
        
        /// <summary>
        /// Yields exactly one id, and MaterialId needs a value when the sequence is enumerated.
        /// </summary>
        public IEnumerable<int> GetEntityIds()
        {
            yield return MaterialId.Value;
        }

        public string GetDomainTypeName()
        {
            return MaterialTypeName;
        }
    }
}
