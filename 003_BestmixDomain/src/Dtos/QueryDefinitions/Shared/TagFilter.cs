/*
 * Multi-select filter over tags, holding a logical operator name, an operator name and tag ids.
 * The ids are its entity ids and Tag is its domain type.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class TagFilter: MultiSelectEntityReferenceFilterClause
    {
        [DatabaseField, JsonProperty]
        public string FilterLogicalOperatorName { get; set; }

        [DatabaseField, JsonProperty]
        public string OperatorName { get; set; }

        [DatabaseField, JsonProperty]
        public List<int> TagIds { get; set; }

        /// <summary>
        /// Returns the stored list itself, so a null list gives null.
        /// </summary>
        public override IEnumerable<int> GetEntityIds()
        {
            return TagIds;
        }

        public override string GetDomainTypeName()
        {
            return BestmixDomainType.Tag.Name;
        }
    }
}
