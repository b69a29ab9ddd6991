/*
 * Describes a selection by its code, domain type, display value and descriptions, and exposes the
 * ids of the entities it holds.
 */
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.DomainObjects
{
    public interface ISelection : IHasCode, IHasDomainType, IHasDisplayValue, IHasDescription, IHasExtendedDescription
    {
        IEnumerable<int> EntityIds { get; }
    }
}
