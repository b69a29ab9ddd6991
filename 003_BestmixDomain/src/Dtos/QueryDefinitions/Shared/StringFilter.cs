/*
 * Filter clause that compares a named string property with a text value using a named operator,
 * stored as database and JSON fields.
 */
using Norrorel.Framework.Attributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class StringFilter: IFilterClause
    {
        [DatabaseField, JsonProperty]
        public string PropertyName { get; set; }

        [DatabaseField, JsonProperty]
        public string OperatorName { get; set; }

        [DatabaseField, JsonProperty]
        public string Value { get; set; }
    }
}
