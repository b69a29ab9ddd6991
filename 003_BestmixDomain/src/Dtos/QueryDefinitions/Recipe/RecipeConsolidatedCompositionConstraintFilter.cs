/*
 * Describes a consolidated composition filter that tests a named constraint of the selected
 * materials against a numeric Value, using stored type and operator names. Unlike the per-material
 * filters, its domain type is fixed to ingredients, whatever material is referenced. The query
 * type is held as a name, and the selected material ids are returned only when that name is
 * EntityIds.
 */
using Norrorel.Framework.Attributes;

using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

using Newtonsoft.Json;

using static Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums.EntitiesSelectedQueryType;

#nullable enable

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

public class RecipeConsolidatedCompositionConstraintFilter : MultiSelectMaterialReferenceFilterClause,
                                                             IRecipeCompositionFilterClause
{
    [DatabaseField, JsonProperty]
    public int? MaterialId { get; set; }

    [DatabaseField, JsonProperty]
    public string? ConstraintName { get; set; }

    [DatabaseField, JsonProperty]
    public string? ConstraintTypeName { get; set; }

    [DatabaseField, JsonProperty]
    public string? ConstraintOperatorName { get; set; }

    [DatabaseField, JsonProperty]
    public double Value { get; set; }

    [DatabaseField, JsonProperty]
    public string? RecipeCompositionQueryTypeName { get; set; }

    [JsonIgnore]
    public EntitiesSelectedQueryType QueryType
    {
        // GetByName receives the stored name with nullability suppressed. The result for a null or
        // unknown name depends on EntitiesSelectedQueryType.
        get { return GetByName(RecipeCompositionQueryTypeName!); }
        set { RecipeCompositionQueryTypeName = value.Name; }
    }

    [DatabaseField, JsonProperty]
    public int? QueryDefinitionId { get; set; }

    public override string GetDomainTypeName()
    {
        // The result is the same for every instance, so no field of this filter affects the domain
        // type.
        return BestmixDomainType.Ingredient.Name;
    }

    public void SetEntityIds(List<int> ids)
    {
        this.MaterialIds = ids;
    }

    public override IEnumerable<int> GetEntityIds()
    {
        // nameof(EntityIds) is compared as the string "EntityIds", so any other stored name makes
        // the filter report no explicit ids.
        if (this.RecipeCompositionQueryTypeName != nameof(EntityIds))
            return new List<int>();

        return this.MaterialIds!;
    }
}
