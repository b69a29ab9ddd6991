/*
 * Contract for an identified object that exposes a read-only, non-nullable material type name.
 */
#nullable enable

using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMaterialTypeName : IHasId
    {
        string MaterialTypeName { get; }
    }
}
