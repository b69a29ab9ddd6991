/*
 * Adds a get-only Id, the framework domain type and a Use flag to the min-max lower-upper limit
 * contract.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasUseMinMaxLowerUpperLimit :
        IHasMinMaxLowerUpperLimit
    {
        int Id { get; }

        NorrorelDomainType DomainType { get; }

        bool Use { get; }
    }
}
