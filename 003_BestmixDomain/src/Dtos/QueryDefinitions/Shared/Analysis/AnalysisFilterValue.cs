/*
 * Holds one saved analysis filter: a logical operator name and nutrient conditions that are
 * persisted and serialized, plus a list of failing conditions that is neither.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;

public class AnalysisFilterValue : IMetaModelObject
{
    [DatabaseField]
    [JsonProperty]
    public string FilterLogicalOperatorName { get; set; }

    [DatabaseField]
    [JsonProperty]
    public List<NutrientCondition> NutrientConditions { get; set; }

    /// <summary>
    /// Starts as an empty list, so callers can add failures without a null check.
    /// </summary>
    public List<NutrientCondition> FailingNutrientConditions { get; set; } = new();
}
