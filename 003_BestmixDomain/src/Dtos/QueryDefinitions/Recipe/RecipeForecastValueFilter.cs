/*
 * Filters recipes by a forecast value, comparing the forecast list given by ForecastListId with
 * Value using OperatorName. That list is reported as the single referenced entity, of the
 * ForecastList domain type.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

public class RecipeForecastValueFilter : IEntityReferenceFilterClause
{
    [DatabaseField] [JsonProperty] public int ForecastListId { get; set; }
    [DatabaseField] [JsonProperty] public string OperatorName { get; set; }
    [DatabaseField] [JsonProperty] public double Value { get; set; }

    /// <summary>
    /// ForecastListId is not nullable, so one id is always yielded, and it is 0 when never set.
    /// </summary>
    public IEnumerable<int> GetEntityIds()
    {
        yield return ForecastListId;
    }

    public string GetDomainTypeName()
    {
        return BestmixDomainType.ForecastList.Name;
    }
}
