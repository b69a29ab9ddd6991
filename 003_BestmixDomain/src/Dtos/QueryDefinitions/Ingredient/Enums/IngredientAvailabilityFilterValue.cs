/*
 * Holds stored and serialized availability filter settings: a logical operator kept by name as a
 * plain string, and a list of site ids.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;

public class IngredientAvailabilityFilterValue : IMetaModelObject
{
    [DatabaseField]
    [JsonProperty]
    public string FilterLogicalOperatorName { get; set; }

    [DatabaseField]
    [JsonProperty] public List<int> SiteIds { get; set; }
}
