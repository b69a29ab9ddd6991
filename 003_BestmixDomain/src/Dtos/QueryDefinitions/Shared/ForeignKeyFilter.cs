/*
 * Multi-select filter on a foreign-key property. It holds the property name, the operator name and
 * the referenced ids, and returns those ids as its entity ids.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class ForeignKeyFilter : MultiSelectEntityReferenceFilterClause
    {
        [DatabaseField, JsonProperty]
        public string PropertyName { get; set; }

        [DatabaseField, JsonProperty]
        public string OperatorName { get; set; }

        [DatabaseField, JsonProperty]
        public List<int> Value { get; set; }

        public override IEnumerable<int> GetEntityIds()
        {
            return Value;
        }

        /// <summary>
        /// The recipe-folder property maps to the Folder domain type. Any other property name is
        /// used directly as the domain type name.
        /// </summary>
        public override string GetDomainTypeName()
        {
            return PropertyName == QueryProperty.RecipeFolder.Name
                ? BestmixDomainType.Folder.Name
                : PropertyName;
        }
    }
}
