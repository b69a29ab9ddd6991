/*
 * Text parameter clause for multi-language parameters. It overrides the base's parameter id,
 * operator name and value to mark them as persisted and serialized fields.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula;

public class FormulaParametersMultiLanguageTextFilter : StringParameterFilterClause
{
    [DatabaseField]
    [JsonProperty]
    public override int? ParameterId { get; set; }
    
    [DatabaseField]
    [JsonProperty]
    public override string OperatorName { get; set; }
    
    [DatabaseField]
    [JsonProperty]
    public override string Value { get; set; }
}
