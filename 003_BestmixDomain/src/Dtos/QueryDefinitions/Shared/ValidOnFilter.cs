/*
 * Holds an optional validity date for a filter clause, and returns new copies with that date
 * converted to UTC or to local time.
 */
using System;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class ValidOnFilter : IFilterClause
    {
        [JsonProperty]
        public DateTime? ValueFilter { get; set; }

        public ValidOnFilter ToUniversalTime()
        {
            return new ValidOnFilter()
            {
                ValueFilter = ValueFilter?.Kind != DateTimeKind.Utc ? ValueFilter?.ToUniversalTime() : ValueFilter
            };
        }

        public ValidOnFilter ToLocalTime()
        {
            return new ValidOnFilter()
            {
                ValueFilter = ValueFilter?.Kind != DateTimeKind.Utc ? ValueFilter : ValueFilter?.ToLocalTime()
            };
        }
    }
}
