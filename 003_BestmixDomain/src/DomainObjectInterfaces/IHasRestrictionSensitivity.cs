/*
 * Adds three settable, nullable Visual cost values (unit, from and till) to the cost sensitivity
 * contract and a domain key.
 */
using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasRestrictionSensitivity :
        IHasCostSensitivity,
        IHasDomainKey
    {
        double? VisualCostUnit { get; set; }

        double? VisualCostFrom { get; set; }

        double? VisualCostTill { get; set; }
    }
}
