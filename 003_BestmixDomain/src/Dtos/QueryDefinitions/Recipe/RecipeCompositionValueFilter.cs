/*
 * Describes a recipe-composition filter that compares a numeric Value against a material's value
 * using a stored operator name. It also implements INumericFilterClause. The query type is
 * persisted only as a name and is converted on access. GetEntityIds returns the selected material
 * ids only when that name is EntityIds.
 */
using Norrorel.Framework.Attributes;

using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

using Newtonsoft.Json;

using static Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums.EntitiesSelectedQueryType;

#nullable enable

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

public class RecipeCompositionValueFilter :
    MultiSelectMaterialReferenceFilterClause,
    IRecipeCompositionFilterClause,
    INumericFilterClause
{
    [DatabaseField, JsonProperty]
    public string? MaterialTypeName { get; set; }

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

    /// <summary>
    /// This view is not serialized. Setting it stores value.Name, and reading it looks the name up
    /// again through GetByName.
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

    /// <summary>
    /// As a record, AliasKey compares by value over the filter and material id pair. The Filter
    /// member is compared with its own Equals.
    /// </summary>
    public record AliasKey(RecipeCompositionValueFilter Filter, int MaterialId);

#endregion

    public override string GetDomainTypeName()
    {
        return this.MaterialTypeName!;
    }

    public void SetEntityIds(List<int> ids)
    {
        this.MaterialIds = ids;
    }

    public override IEnumerable<int> GetEntityIds()
    {
        // With a name such as "AllEntities", the name differs from "EntityIds", so an empty list
        // is returned even if MaterialIds holds ids.
        if (this.RecipeCompositionQueryTypeName != nameof(EntityIds))
            return new List<int>();

        return this.MaterialIds!;
    }
}
