/*
 * Filters recipes by a single stored name, RecipeUsedAsName, and references no entities.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

public class RecipeUsedAsFilter : IFilterClause
{
    [DatabaseField] [JsonProperty] public string RecipeUsedAsName { get; set; }
}
