/*
 * Represents one numeric filter clause on a product's consolidated composition: a material id,
 * value type name, operator name and number. Its entity id is its single material id, belonging to
 * the ingredient domain type.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Product
{
    public class ProductConsolidatedCompositionValueFilter : INumericProductCompositionFilterClause
    {
        [DatabaseField]
        [JsonProperty]
        public int? MaterialId { get; set; }

        [DatabaseField]
        [JsonProperty]
        public string ValueTypeName { get; set; }

        [DatabaseField]
        [JsonProperty]
        public string OperatorName { get; set; }

        [DatabaseField]
        [JsonProperty]
        public double Value { get; set; }

        public IEnumerable<int> GetEntityIds()
        {
            // Yields exactly one id. If MaterialId is null, reading Value throws
            // InvalidOperationException when the sequence is enumerated, not when the method is
            // called.
            yield return MaterialId.Value;
        }
        
        public string GetDomainTypeName()
        {
            return BestmixDomainType.Ingredient.Name;
        }

    }
}
