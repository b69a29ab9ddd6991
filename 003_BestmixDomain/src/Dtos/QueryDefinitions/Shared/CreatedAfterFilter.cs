/*
 * Holds an optional lower bound on creation time as a JSON filter clause, and returns new copies
 * with that bound in UTC or in local time without changing the current instance.
 */
using System;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class CreatedAfterFilter : IFilterClause
    {
        [JsonProperty]
        public DateTime? ValueFilter { get; set; }

        public CreatedAfterFilter ToUniversalTime()
        {
            // Any non-UTC kind, Unspecified included, is converted as if it were local time, and a
            // null bound stays null.
            return new()
            {
                ValueFilter = ValueFilter?.Kind != DateTimeKind.Utc ? ValueFilter?.ToUniversalTime() : ValueFilter
            };
        }

        public CreatedAfterFilter ToLocalTime()
        {
            return new()
            {
                ValueFilter = ValueFilter?.Kind != DateTimeKind.Utc ? ValueFilter : ValueFilter?.ToLocalTime()
            };
        }
    }
}
