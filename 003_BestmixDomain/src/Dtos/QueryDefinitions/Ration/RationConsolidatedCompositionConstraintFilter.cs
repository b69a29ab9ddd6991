/*
 * Describes a constraint filter on a ration's consolidated composition: a named constraint, its
 * type, its operator and a numeric Value for one material. Unlike the plain composition filters it
 * stores no material type name, so the referenced entity is always reported as an ingredient.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ration
{
    public class RationConsolidatedCompositionConstraintFilter : IRationCompositionFilterClause
    {
        [DatabaseField] [JsonProperty] public int? MaterialId { get; set; }

        [DatabaseField] [JsonProperty] public string ConstraintName { get; set; }

        [DatabaseField] [JsonProperty] public string ConstraintTypeName { get; set; }
        [DatabaseField] [JsonProperty] public string ConstraintOperatorName { get; set; }
        [DatabaseField] [JsonProperty] public double Value { get; set; }
        [DatabaseField] [JsonProperty] public string RationCompositionTypeName { get; set; }

        public IEnumerable<int> GetEntityIds()
        {
            yield return MaterialId.Value;
        }

        /// <summary>
        /// Returns the Ingredient domain type whatever MaterialId points at, and the id alone is
        /// paired with this type name.
        /// </summary>
        public string GetDomainTypeName()
        {
            return BestmixDomainType.Ingredient.Name;
        }
    }
}
