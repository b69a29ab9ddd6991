/*
 * Holds one consolidated composition constraint condition for product queries: a material id, the
 * constraint's name, type and operator names, and a numeric value, each mapped as a database field
 * and JSON property. It reports the material id as its single entity id, of the ingredient domain
 * type.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Product
{
    public class ProductConsolidatedCompositionConstraintFilter : IProductCompositionFilterClause, IMetaModelObject
    {
        [DatabaseField]
        [JsonProperty]
        public int? MaterialId { get; set; }

        [DatabaseField]
        [JsonProperty]
        public string ConstraintName { get; set; }

        [DatabaseField]
        [JsonProperty]
        public string ConstraintTypeName { get; set; }

        [DatabaseField]
        [JsonProperty]
        public string ConstraintOperatorName { get; set; }

        [DatabaseField]
        [JsonProperty]
        public double Value { get; set; }

        public IEnumerable<int> GetEntityIds()
        {
            // Runs only when the sequence is enumerated, not when GetEntityIds is called, so a
            // null MaterialId makes .Value throw InvalidOperationException at enumeration time.
            yield return MaterialId.Value;
        }

        public string GetDomainTypeName()
        {
            return BestmixDomainType.Ingredient.Name;
        }
    }
}
