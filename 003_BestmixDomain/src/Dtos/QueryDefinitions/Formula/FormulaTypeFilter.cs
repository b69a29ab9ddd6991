/*
 * Clause that filters by formula type using only a stored operator name.
 */
using Norrorel.Framework.Attributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula;

public class FormulaTypeFilter : IFilterClause
{
    [DatabaseField]
    [JsonProperty]
    public string OperatorName { get; set; }
}
