/*
 * Filter clause for what is valid at the current moment. Both conversions ignore the stored value
 * and return a new copy holding the clock reading at call time, in UTC or in local time.
 */
using System;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class ValidNowFilter : IFilterClause
    {
        [JsonProperty]
        public DateTime ValueFilter { get; set; }

        public ValidNowFilter ToUniversalTime()
        {
            return new()
            {
                ValueFilter = DateTime.Now.ToUniversalTime()
            };
        }

        public ValidNowFilter ToLocalTime()
        {
            return new()
            {
                ValueFilter = DateTime.Now
            };
        }
    }
}
