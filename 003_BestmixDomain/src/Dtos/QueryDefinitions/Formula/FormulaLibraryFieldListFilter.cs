/*
 * Clause holding one library id, an operator name and a code, and reporting that library as its
 * only referenced entity.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula;

public class FormulaLibraryFieldListFilter : IEntityReferenceFilterClause
{
    [DatabaseField]
    [JsonProperty]
    public int? LibraryId { get; set; }

    [DatabaseField]
    [JsonProperty]
    public string OperatorName { get; set; }

    [DatabaseField]
    [JsonProperty]
    public string Code { get; set; }

    public IEnumerable<int> GetEntityIds()
    {
        // This is an iterator method, so LibraryId.Value is read only on enumeration. LibraryId
        // must be set by then, or reading it throws.
        yield return LibraryId.Value;
    }

    public string GetDomainTypeName()
    {
        return BestmixDomainType.Library.Name;
    }
}
