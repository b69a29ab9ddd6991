/*
 * Parameter clause that matches a parameter against a true or false value and reports that
 * parameter as its single referenced entity.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula;

public class FormulaParametersBooleanFilter : ParameterFilterClause
{
    [DatabaseField]
    [JsonProperty]
    public override int? ParameterId { get; set; }
    
    [DatabaseField]
    [JsonProperty]
    public bool Value { get; set; }

    public IEnumerable<int> GetEntityIds()
    {
        // Deferred by yield: ParameterId must have a value by the time the result is enumerated.
        yield return ParameterId.Value;
    }

    public string GetDomainTypeName()
    {
        return BestmixDomainType.Parameter.Name;
    }
}
