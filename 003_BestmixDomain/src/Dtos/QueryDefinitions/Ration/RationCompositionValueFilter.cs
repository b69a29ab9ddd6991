/*
 * Describes a ration composition filter that compares a material's value of type ValueTypeName
 * against Value using OperatorName. It can also be handled as a numeric filter clause through
 * INumericFilterClause. MaterialId and MaterialTypeName identify the single referenced entity.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ration;

public class RationCompositionValueFilter : IRationCompositionFilterClause, INumericFilterClause
{
    [DatabaseField] [JsonProperty] public string MaterialTypeName { get; set; }

    [DatabaseField] [JsonProperty] public int? MaterialId { get; set; }

    [DatabaseField] [JsonProperty] public string ValueTypeName { get; set; }
    [DatabaseField] [JsonProperty] public string OperatorName { get; set; }
    [DatabaseField] [JsonProperty] public double Value { get; set; }
    [DatabaseField] [JsonProperty] public string UsageOperatorName { get; set; }

    [DatabaseField] [JsonProperty] public string RationCompositionTypeName { get; set; }
    
    /// <summary>
    /// The id is read from MaterialId only when the sequence is enumerated, so MaterialId must be
    /// set before then.
    /// </summary>
    public IEnumerable<int> GetEntityIds()
    {
        yield return MaterialId.Value;
    }

    public string GetDomainTypeName()
    {
        return MaterialTypeName;
    }
}
