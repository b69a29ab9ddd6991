/*
 * Adds a read-only NorrorelTypedId to the material type name and id contracts.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Core;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasMaterialTypedId : IHasMaterialTypeName, IHasId
{
    NorrorelTypedId MaterialTypedId { get; }
}
