/*
 * Multi-select clause holding a set of library ids, a comparison operator name, a logical operator
 * name and a library type name. It reports those libraries as its referenced entities.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula;

public class FormulaGhsLibraryFilter : MultiSelectEntityReferenceFilterClause
{
    [DatabaseField]
    [JsonProperty]
    public string FilterLogicalOperatorName { get; set; }

    [DatabaseField]
    [JsonProperty]
    public List<int> LibraryIds { get; set; }

    [DatabaseField]
    [JsonProperty]
    public string OperatorName { get; set; }

    [DatabaseField]
    [JsonProperty]
    public string LibraryTypeName { get; set;}

    public override IEnumerable<int> GetEntityIds()
    {
        // Returns the stored list itself, paired with the Library domain type below, as the
        // referenced entities.
        return LibraryIds;
    }

    public override string GetDomainTypeName()
    {
        return BestmixDomainType.Library.Name;
    }
}
