/*
 * Carries an optional upper bound on creation time for a query filter, with methods that return
 * new copies of the bound in UTC or in local time.
 */
using System;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class CreatedBeforeFilter : IFilterClause
    {
        [JsonProperty]
        public DateTime? ValueFilter { get; set; }

        public CreatedBeforeFilter ToUniversalTime()
        {
            // Local and Unspecified values are converted as local time, UTC values are copied
            // unchanged, and null stays null.
            return new CreatedBeforeFilter()
            {
                ValueFilter = ValueFilter?.Kind != DateTimeKind.Utc ? ValueFilter?.ToUniversalTime() : ValueFilter
            };
        }

        public CreatedBeforeFilter ToLocalTime()
        {
            // Only UTC values are converted, while Local and Unspecified values are passed through
            // unchanged.
            return new CreatedBeforeFilter()
            {
                ValueFilter = ValueFilter?.Kind != DateTimeKind.Utc ? ValueFilter : ValueFilter?.ToLocalTime()
            };
        }
    }
}
