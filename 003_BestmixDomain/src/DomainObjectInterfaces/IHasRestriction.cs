/*
 * Restriction contract that gathers use and min-max limits, restriction sensitivity and a domain
 * key, and adds eight get-only boolean flags.
 */
using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Bestmix.Domain.DomainObjectInterfaces
{

    /// <summary>
    /// IHasMinMaxLowerUpperLimit and IHasDomainKey also arrive through other listed bases; C#
    /// merges the repeats, so each member is implemented once.
    /// </summary>
    public interface IHasRestriction :
        IHasUseMinMaxLowerUpperLimit,
        IHasMinMaxLowerUpperLimit,
        IHasRestrictionSensitivity,
        IHasDomainKey
    {
        bool IsAbsolute { get; }

        bool IsAbsoluteDM { get; }

        bool IsAbsoluteRef { get; }

        bool IsAmountMain { get; }

        bool IsAmountDMMain { get; }

        bool IsAmountRefMain { get; }

        bool IsAmountBasis { get; }

        bool IsAmountConcentrate { get; }
    }
}
