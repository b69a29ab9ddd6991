/*
 * JSON filter clause carrying a single customer filter name string.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class CustomerFilter : IFilterClause
    {
        [JsonProperty]
        public string CustomerFilterName { get; set; }
    }
}
