/*
 * Describes a declaration condition on ingredients: a declaration set, method and option, compared
 * through an operator against a numeric value. It references exactly one declaration set, which
 * GetEntityIds reports along with the declaration set domain type name.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient
{
    public class IngredientDeclarationFilter : IEntityReferenceFilterClause, IMetaModelObject
    {
        [DatabaseField]
        [JsonProperty]
        public int? DeclarationSetId { get; set; }

        [DatabaseField]
        [JsonProperty]
        public int? DeclarationMethodId { get; set; }

        [DatabaseField]
        [JsonProperty]
        public string DeclarationOptionName { get; set; }

        [DatabaseField]
        [JsonProperty]
        public int? DeclarationOptionId { get; set; }

        [DatabaseField]
        [JsonProperty]
        public string OperatorName { get; set; }

        [DatabaseField]
        [JsonProperty]
        public double? Value { get; set; }

        public string GetDomainTypeName() => BestmixDomainType.DeclarationSet.Name;

        /// <summary>
        /// This is an iterator, so DeclarationSetId is read only when the result is enumerated. If
        /// it is null at that point, reading .Value throws InvalidOperationException.
        /// </summary>
        public IEnumerable<int> GetEntityIds() { yield return DeclarationSetId.Value; }
	}
}
