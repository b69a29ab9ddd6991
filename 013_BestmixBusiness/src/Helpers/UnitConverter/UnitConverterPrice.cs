/*
 * Converts prices in two chained steps. The first step converts between the value's currency unit
 * and the target currency. The optional second step applies the price weight unit. Only the units
 * list reaches the base, with no unit system, and the currency and price weight unit are fixed at
 * construction.
 */
using System.Collections.Generic;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.UnitConverter
{
    public class UnitConverterPrice : UnitConverterBase
    {
        private readonly int _currencyId;
        private readonly int _priceWeightUnitId;

        public UnitConverterPrice(IEnumerable<IUnit> units,int currencyId,int priceWeightUnitId) : base(units)
        {
            _currencyId = currencyId;
            _priceWeightUnitId = priceWeightUnitId;
        }

        /// <summary>
        /// Base-to-system runs the currency step as hasUnit unit to currency, then the weight step
        /// as price weight unit to null; applyPriceWeightUnit false skips the second step.
        /// </summary>
        public double? ConvertValueFromBaseToUnitSystem(double? value, IHasUnit hasUnit = null, int? overrideCurrencyId = null, bool applyPriceWeightUnit = true)
        {
            if (hasUnit != null)
            {
                // The guard fails when the unit is not a currency unit, and also when the unit id
                // is missing from UnitMap, because the null-conditional then yields null.
                Ensure.That(UnitMap.GetValueForKey(hasUnit.UnitId)?.UnitTypeName == BestmixUnitType.CurrencyUnit.Name,"Can only use the UnitPriceConverter for Currency unittypes");
            }

            // overrideCurrencyId, when given, replaces the constructor's currency for this call
            // only.
            var convertedValue = ConvertFromUnitToUnit(value, hasUnit?.UnitId, overrideCurrencyId ?? _currencyId);
            if (applyPriceWeightUnit)
            {
                convertedValue = ConvertFromUnitToUnit(convertedValue, _priceWeightUnitId, null);
            }

            return convertedValue;
        }
        
        /// <summary>
        /// System-to-base swaps the argument order of both steps, so currency goes to the hasUnit
        /// unit and null goes to the price weight unit.
        /// </summary>
        public double? ConvertValueFromUnitSystemToBase(double? value, IHasUnit hasUnit = null, int? overrideCurrencyId = null, bool applyPriceWeightUnit = true)
        {
            if (hasUnit != null)
            {
                Ensure.That(UnitMap.GetValueForKey(hasUnit.UnitId)?.UnitTypeName == BestmixUnitType.CurrencyUnit.Name,"Can only use the UnitPriceConverter for Currency unittypes");
            }
            var convertedValue = ConvertFromUnitToUnit(value, overrideCurrencyId ?? _currencyId, hasUnit?.UnitId);
            if (applyPriceWeightUnit)
            {
                convertedValue = ConvertFromUnitToUnit(convertedValue, null, _priceWeightUnitId);
            }

            return convertedValue;
        }
    }
}
