/*
 * Describes a consolidated composition filter that compares a numeric value of the selected
 * materials with Value through a stored operator name. It implements INumericFilterClause. Its
 * domain type is always the ingredient type. The query type is persisted only as its name.
 * GetEntityIds hands out MaterialIds solely for the EntityIds query type and an empty list
 * otherwise.
 */
using Norrorel.Framework.Attributes;

using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

using Newtonsoft.Json;

using static Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums.EntitiesSelectedQueryType;

#nullable enable

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

public class RecipeConsolidatedCompositionValueFilter :
    MultiSelectMaterialReferenceFilterClause,
    IRecipeCompositionFilterClause,
    INumericFilterClause
{
    [DatabaseField, JsonProperty]
    public int? MaterialId { get; set; }

    [DatabaseField, JsonProperty]
    public string? ValueTypeName { get; set; }

    [DatabaseField, JsonProperty]
    public string? OperatorName { get; set; }

    [DatabaseField, JsonProperty]
    public double Value { get; set; }

    [DatabaseField, JsonProperty]
    public string? UsageOperatorName { get; set; }

    [DatabaseField, JsonProperty]
    public string? RecipeCompositionQueryTypeName { get; set; }

    [JsonIgnore]
    public EntitiesSelectedQueryType QueryType
    {
        get { return GetByName(RecipeCompositionQueryTypeName!); }
        // The setter keeps only the name, so the persisted and serialized form holds no
        // EntitiesSelectedQueryType object.
        set { RecipeCompositionQueryTypeName = value.Name; }
    }

    [DatabaseField, JsonProperty]
    public int? QueryDefinitionId { get; set; }

#region Equality Members

    /// <summary>
    /// AliasKey pairs this filter with one material id, giving a value-equal key for each
    /// combination.
    /// </summary>
    public record AliasKey(RecipeConsolidatedCompositionValueFilter Filter, int MaterialId);

#endregion

    public override string GetDomainTypeName()
    {
        return BestmixDomainType.Ingredient.Name;
    }

    /// <summary>
    /// Ids stay in the base MaterialIds, and GetEntityIds only returns them while the query type
    /// name is EntityIds.
    /// </summary>
    public void SetEntityIds(List<int> ids)
    {
        this.MaterialIds = ids;
    }

    public override IEnumerable<int> GetEntityIds()
    {
        // When the stored name is not "EntityIds", a new empty list is returned, so callers never
        // see stale ids kept from an earlier selection.
        if (this.RecipeCompositionQueryTypeName != nameof(EntityIds))
            return new List<int>();

        return this.MaterialIds!;
    }
}
