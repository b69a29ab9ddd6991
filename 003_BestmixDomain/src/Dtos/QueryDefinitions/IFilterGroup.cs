/*
 * Group of filters joined by a named logical operator; the filters are untyped objects.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.QueryDefinitions;

public interface IFilterGroup
{
    string FilterLogicalOperatorName { get; set; }
    List<object> FiltersToUse { get; }
}
