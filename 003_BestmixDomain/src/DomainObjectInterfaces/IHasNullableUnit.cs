/*
 * Contract for a read-only nullable unit id and its nullable ListUnit.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasNullableUnit
{
    int? UnitId { get; }
    ListUnit? Unit { get; }
}
