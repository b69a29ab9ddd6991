/*
 * Adds a method returning nullable constraint detail text to a domain key holder.
 */
using Norrorel.Framework.DomainObjects.Domainkeys;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasGetConstraintDetailInfo : IHasDomainKey
{
    string? GetConstraintDetailInfo();
}
