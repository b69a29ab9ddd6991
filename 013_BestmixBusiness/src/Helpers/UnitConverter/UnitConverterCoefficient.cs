/*
 * Converts values for a coefficient by resolving the coefficient id to its unit id. It then
 * delegates to the base conversion with that unit id and the perBaseForAnalysisUnit flag.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.UnitConverter
{
    public class UnitConverterCoefficient : UnitConverterBase
    {
        private readonly Dictionary<int, int> _coefficientsDic;

        public UnitConverterCoefficient(IUnitSystem unitSystem, IEnumerable<IUnit> units,
            IEnumerable<ListCoefficient> coefficients) : base(unitSystem, units)
        {
            // Maps coefficient Id to UnitId; ToDictionary throws on a duplicate coefficient Id.
            _coefficientsDic = coefficients.ToDictionary(x => x.Id, x => x.UnitId);
        }

        public double? ConvertValueFromBaseToUnitSystem(double? value, int coefficientId, bool perBaseForAnalysisUnit = false)
        {
            // A null value returns null without any lookup; otherwise an unknown coefficientId
            // throws KeyNotFoundException from the dictionary indexer.
            if (value.HasValue)
            {
                return ConvertValueFromBaseToUnitSystem(value, (int?)_coefficientsDic[coefficientId], perBaseForAnalysisUnit);
            }

            return null;
        }

        public double? ConvertValueFromUnitSystemToBase(double? value, int coefficientId, bool perBaseForAnalysisUnit)
        {
            if (value.HasValue)
            {
                return ConvertValueFromUnitSystemToBase(value, (int?)_coefficientsDic[coefficientId], perBaseForAnalysisUnit);
            }

            return null;
        }
    }
}
