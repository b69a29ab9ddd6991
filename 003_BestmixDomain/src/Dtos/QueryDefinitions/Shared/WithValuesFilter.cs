/*
 * Filter clause naming a with-values filter for a parent entity, given by id and domain type name,
 * together with lists of selected site ids and selected customer ids.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class WithValuesFilter : IFilterClause
    {
        [JsonProperty]
        public int ParentEntityId { get; set; }

        [JsonProperty]
        public string ParentDomainTypeName { get; set; }

        [JsonProperty]
        public string WithValuesFilterName { get; set; }

        [JsonProperty]
        public List<int> SelectedSitesIds { get; set; }

        [JsonProperty]
        public List<int> SelectedCustomersIds { get; set; }
    }
}
