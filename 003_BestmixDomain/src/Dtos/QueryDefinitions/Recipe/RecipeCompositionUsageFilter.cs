/*
 * Describes a recipe-composition filter that selects materials by their usage, storing the
 * material type, usage, usage operator and query type as plain names. QueryType converts the
 * stored name into an EntitiesSelectedQueryType and back. GetEntityIds exposes the chosen material
 * ids only when that name is EntityIds.
 */
using Norrorel.Framework.Attributes;

using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

using Newtonsoft.Json;

using static Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums.EntitiesSelectedQueryType;

#nullable enable

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

public class RecipeCompositionUsageFilter : MultiSelectMaterialReferenceFilterClause, IRecipeCompositionFilterClause
{
    [DatabaseField, JsonProperty]
    public string MaterialTypeName { get; set; }

    [DatabaseField, JsonProperty]
    public int? MaterialId { get; set; }

    [DatabaseField, JsonProperty]
    public string? UsageName { get; set; }

    [DatabaseField, JsonProperty]
    public string? UsageOperatorName { get; set; }

    [DatabaseField, JsonProperty]
    public string? RecipeCompositionQueryTypeName { get; set; }

    /// <summary>
    /// Only RecipeCompositionQueryTypeName is stored and serialized. This view rebuilds the query
    /// type from the name on each read and writes its Name back on set.
    /// </summary>
    [JsonIgnore]
    public EntitiesSelectedQueryType QueryType
    {
        get { return GetByName(RecipeCompositionQueryTypeName!); }
        set { RecipeCompositionQueryTypeName = value.Name; }
    }

    [DatabaseField, JsonProperty]
    public int? QueryDefinitionId { get; set; }

#region Equality Members

    public record AliasKey(RecipeCompositionUsageFilter Filter, int MaterialId);

#endregion

    public override string GetDomainTypeName()
    {
        // The domain type follows whatever material type name was stored, rather than a fixed
        // type.
        return this.MaterialTypeName;
    }

    public void SetEntityIds(List<int> ids)
    {
        this.MaterialIds = ids;
    }

    public override IEnumerable<int> GetEntityIds()
    {
        // nameof gives the literal "EntityIds", so any other query type name, or null, yields a
        // new empty list.
        if (this.RecipeCompositionQueryTypeName != nameof(EntityIds))
            return new List<int>();

        return this.MaterialIds!;
    }
}
