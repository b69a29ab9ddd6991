/*
 * JSON filter clause carrying a single created-by filter name string.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class CreatedByFilter : IFilterClause
    {
        [JsonProperty]
        public string CreatedByFilterName { get; set; }
    }
}
