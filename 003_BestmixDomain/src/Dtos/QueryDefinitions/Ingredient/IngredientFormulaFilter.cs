/*
 * Describes a filter that selects ingredients by formulas. It persists the formula domain type,
 * operator and composition type names, the formula ids and an optional query definition id. The
 * query type is stored by name, and QueryType converts it to and from EntitiesSelectedQueryType.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;

public class IngredientFormulaFilter : MultiSelectEntityReferenceFilterClause, ISubQueryableFilterClause
{
    public IngredientFormulaFilter()
    {
        // Defaults the query type to EntityIds, so a new filter returns FormulaIds from
        // GetEntityIds.
        IngredientFormulaQueryTypeName = EntitiesSelectedQueryType.EntityIds.Name;
    }

    [DatabaseField]
    [JsonProperty]
    public string FormulaDomainTypeName { get; set; }

    [DatabaseField]
    [JsonProperty]
    public string OperatorName { get; set; }

    [DatabaseField]
    [JsonProperty] public string IngredientFormulaQueryTypeName { get; set; }

    [JsonIgnore]
    public EntitiesSelectedQueryType QueryType
    {
        get => EntitiesSelectedQueryType.GetByName(IngredientFormulaQueryTypeName);
        set => IngredientFormulaQueryTypeName = value.Name;
    }

    [DatabaseField]
    [JsonProperty] public List<int> FormulaIds { get; set; }

    /// <summary>
    /// Replaces FormulaIds without changing the query type.
    /// </summary>
    public void SetEntityIds(List<int> ids)
    {
        FormulaIds = ids;
    }

    [DatabaseField]
    [JsonProperty] public int? QueryDefinitionId { get; set; }

    [DatabaseField]
    [JsonProperty] public string CompositionTypeName { get; set; }

    public override IEnumerable<int> GetEntityIds()
    {
        // Ids count only for the EntityIds query type; any other type name gives an empty list,
        // even when FormulaIds is filled. In EntityIds mode the result is null if FormulaIds was
        // never set.
        return IngredientFormulaQueryTypeName == EntitiesSelectedQueryType.EntityIds.Name ? FormulaIds : new List<int>();
    }

    public override string GetDomainTypeName()
    {
        return FormulaDomainTypeName;
    }
}
