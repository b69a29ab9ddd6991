/*
 * Filter clause storing one property name, as both a database field and a JSON field, for the
 * framework-ingredient comparison.
 */
using Norrorel.Framework.Attributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class EqualToFrameworkIngredientFilter : IFilterClause
    {
        [DatabaseField, JsonProperty]
        public string PropertyName { get; set; }
    }
}
