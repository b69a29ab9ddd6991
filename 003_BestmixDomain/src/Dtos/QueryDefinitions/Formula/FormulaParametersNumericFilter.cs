/*
 * Numeric parameter clause that compares a parameter with a double through a named operator. The
 * overrides attach persistence and JSON attributes to the base members.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula;

public class FormulaParametersNumericFilter : NumericParameterFilterClause
{
    [DatabaseField]
    [JsonProperty]
    public override int? ParameterId { get; set; }
    
    [DatabaseField]
    [JsonProperty]
    public override string OperatorName { get; set; }

    [DatabaseField]
    [JsonProperty]
    public override double Value { get; set; }
}
