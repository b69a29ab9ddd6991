/*
 * Clause that compares an inclusion rate on a named base with a double value through a named
 * operator. It carries no entity references.
 */
using Norrorel.Framework.Attributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula;

public class InclusionRateFilter : IFilterClause
{
    [DatabaseField]
    [JsonProperty]
    public string InclusionRateBaseName { get; set; }
    
    [DatabaseField]
    [JsonProperty]
    public string OperatorName { get; set; }
    
    [DatabaseField]
    [JsonProperty]
    public double Value { get; set; }
}
