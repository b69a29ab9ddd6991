/*
 * Filter on claim values, given as claim ids, property, operator and enum value. It resolves
 * matching entity ids and the domain type, and reports whether it is complete.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.QueryDefinitions;

public interface IClaimValueFilter
{
	List<int> ClaimIds { get; set; }
	string PropertyName { get; set; }
	string OperatorName { get; set; }
	string EnumValue { get; set; }
	IEnumerable<int> GetEntityIds();
	string GetDomainTypeName();
	bool IsComplete { get; }
}
