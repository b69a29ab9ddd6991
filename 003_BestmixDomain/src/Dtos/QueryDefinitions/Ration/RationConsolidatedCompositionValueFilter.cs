/*
 * Describes a value filter on a ration's consolidated composition that compares a value of type
 * ValueTypeName with Value using OperatorName. It is usable as both a composition filter clause
 * and a numeric filter clause. The single referenced entity is MaterialId, read as an ingredient.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ration
{
    public class RationConsolidatedCompositionValueFilter : IRationCompositionFilterClause, INumericFilterClause
    {
        [DatabaseField] [JsonProperty] public int? MaterialId { get; set; }
        [DatabaseField] [JsonProperty] public string ValueTypeName { get; set; }
        [DatabaseField] [JsonProperty] public string OperatorName { get; set; }
        [DatabaseField] [JsonProperty] public double Value { get; set; }
        [DatabaseField] [JsonProperty] public string UsageOperatorName { get; set; }

        [DatabaseField] [JsonProperty]
        public string RationCompositionTypeName { get; set; }

        /// <summary>
        /// Yields one id, and MaterialId must be set before the sequence is enumerated.
        /// </summary>
        public IEnumerable<int> GetEntityIds()
        {
            yield return MaterialId.Value;
        }

        /// <summary>
        /// No material type is stored here, so every instance returns the Ingredient type name.
        /// </summary>
        public string GetDomainTypeName()
        {
            return BestmixDomainType.Ingredient.Name;
        }
    }
}
