/*
 * Wraps an analysis filter value as an entity-reference clause whose referenced entities are the
 * nutrients named in its conditions.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula;

public class FormulaAnalysisFilter : IEntityReferenceFilterClause
{
    public FormulaAnalysisFilter()
    {
    }

    public FormulaAnalysisFilter(AnalysisFilterValue value) => 
        Value = value;

    [DatabaseField]
    [JsonProperty]
    public AnalysisFilterValue Value { get; set; }

    /// <summary>
    /// The projection is lazy, so Value and its NutrientConditions are read only when the result is
    /// enumerated. Two conditions yield their two nutrient ids in order, with duplicates kept.
    /// </summary>
    public IEnumerable<int> GetEntityIds() => 
        Value.NutrientConditions.Select(n => n.NutrientId);

    public string GetDomainTypeName() => 
        BestmixDomainType.Nutrient.Name;
}
