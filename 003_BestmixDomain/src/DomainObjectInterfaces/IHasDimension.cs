/*
 * Contract that adds a read-only ListDimension to the nullable dimension id.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasDimension : IHasNullableDimensionId
{
	ListDimension Dimension { get; }
}
