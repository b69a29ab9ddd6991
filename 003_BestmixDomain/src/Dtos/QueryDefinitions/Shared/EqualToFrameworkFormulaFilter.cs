/*
 * Filter clause storing one property name, as both a database field and a JSON field, for the
 * framework-formula comparison.
 */
using Norrorel.Framework.Attributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class EqualToFrameworkFormulaFilter : IFilterClause
    {
        [DatabaseField, JsonProperty]
        public string PropertyName { get; set; }
    }
}
