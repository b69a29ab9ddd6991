/*
 * Combines framework override tracking with constraint bounds and adds the material's read-only
 * typed id.
 */
using Norrorel.Framework.Core;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasPushPullFrameworkMaterialConstraintValue : IHasPushPullFrameworkValue, IHasPushPullFrameworkConstraint
    {
        NorrorelTypedId MaterialTypedId { get; }
    }
}
