/*
 * JSON filter clause carrying a single version filter name string.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class VersionFilter : IFilterClause
    {
        [JsonProperty]
        public string VersionFilterName { get; set; }
    }
}
