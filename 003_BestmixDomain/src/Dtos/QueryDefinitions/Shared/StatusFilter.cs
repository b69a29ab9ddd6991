/*
 * Multi-select filter over statuses, holding a logical operator name, an operator name and status
 * ids. The ids are its entity ids and Status is its domain type.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class StatusFilter: MultiSelectEntityReferenceFilterClause
    {
        [DatabaseField, JsonProperty]
        public string FilterLogicalOperatorName { get; set; }

        [DatabaseField, JsonProperty]
        public string OperatorName { get; set; }

        [DatabaseField, JsonProperty]
        public List<int> StatusIds { get; set; }

        /// <summary>
        /// Returns the stored list itself, so a null list gives null.
        /// </summary>
        public override IEnumerable<int> GetEntityIds()
        {
            return StatusIds;
        }

        public override string GetDomainTypeName()
        {
            return BestmixDomainType.Status.Name;
        }
    }
}
