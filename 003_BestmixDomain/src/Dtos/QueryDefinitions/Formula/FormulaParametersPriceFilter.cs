/*
 * A separate numeric clause type for price parameters, comparing the parameter with a double value
 * through a named operator. The overrides attach persistence and JSON attributes.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula;

public class FormulaParametersPriceFilter : NumericParameterFilterClause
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
