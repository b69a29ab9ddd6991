/*
 * Describes one ration composition filter condition that compares a named constraint of a material
 * against a numeric Value, with every field marked for database storage and JSON serialization.
 * GetEntityIds and GetDomainTypeName together name the single referenced entity: the material's
 * id, and the type name taken from MaterialTypeName.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ration
{
    public class RationCompositionConstraintFilter : IRationCompositionFilterClause
    {
        [DatabaseField] [JsonProperty] public string MaterialTypeName { get; set; }

        [DatabaseField] [JsonProperty] public int? MaterialId { get; set; }

        [DatabaseField] [JsonProperty] public string ConstraintName { get; set; }

        [DatabaseField] [JsonProperty] public string ConstraintTypeName { get; set; }

        [DatabaseField] [JsonProperty] public string ConstraintOperatorName { get; set; }

        [DatabaseField] [JsonProperty] public double Value { get; set; }

        [DatabaseField] [JsonProperty]
        public string RationCompositionTypeName { get; set; }
        /// <summary>
        /// This is a lazy iterator, so MaterialId.Value is read only when the sequence is
        /// enumerated, and MaterialId must hold a value by then.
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
