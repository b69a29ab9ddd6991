/*
 * Adds a persisted, JSON-serialized list of material ids and a logical operator name to the
 * multi-select clause, and leaves id retrieval and the type name to subclasses.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions
{
    public abstract class MultiSelectMaterialReferenceFilterClause : MultiSelectEntityReferenceFilterClause
    {
        [DatabaseField]
        [JsonProperty]
        public List<int> MaterialIds { get; set; }

        [DatabaseField]
        [JsonProperty]
        public string FilterLogicalOperatorName { get; set; }
    }
}
