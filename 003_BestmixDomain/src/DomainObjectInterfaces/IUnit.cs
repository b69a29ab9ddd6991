/*
 * Unit contract with id, code and unit type, adding a settable base-unit flag, a nullable factor
 * and a weight-base flag.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IUnit :
        IHasId,
        IHasCode,
        IHasUnitType,
        IHasDomainSubType<BestmixUnitType>
    {
        bool IsBaseUnit { get; set; }

        /// <summary>
        /// Factor is nullable, so callers that read it must handle null.
        /// </summary>
        double? Factor { get; set; }

        bool UseWeightBase { get; set; }
    }
}
