/*
 * Static helpers for evaluation optimization: one reads the parameter id configured for an
 * application setting key, and the other writes a price into a parameter value collection,
 * converting it between units.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Common
{
    internal static class EvaluationOptimizationHelper
    {
        /// <summary>
        /// Finds the stored setting by the domain key that a new setting value builds from the key
        /// name. Returns null when no setting with that key is stored.
        /// </summary>
        public static int? GetEvaluationOptimizationSettingValue(ApplicationSettings applicationSettings, NorrorelApplicationSettingKey bestmixApplicationSettingKey)
        {
            var evaluationOptSettingValue = new EvaluationOptimizationSettingValue(bestmixApplicationSettingKey.Name);
            evaluationOptSettingValue = applicationSettings.EvaluationOptimizationSettings.SettingValues.GetByDomainKey(evaluationOptSettingValue.DomainKey);
            return evaluationOptSettingValue?.ParameterId;
        }

        /// <summary>
        /// Finds the parameter value for parameterId, adding a new one when it is absent.
        /// VisualValue gets the price converted from the optimization weight unit to the price
        /// weight unit. Value then also passes through the base unit system and back using the
        /// parameter's own currency.
        /// </summary>
        public static void SetEvaluationPrice(TokenWithParameters errorToken, int parameterId, UnitConverterPrice unitPriceConverter, int? priceWeightUnitId, int? evaluationOptimizationPriceUnitWeightId, double? price, ParameterValueCollection parameterValues)
        {
            // Any error token clears the price, so both stored values become null.
            price = errorToken?.Token != null ? null : price;

            var parameterValue = new ParameterValue(parameterId);
            var paramValue = parameterValues.GetByDomainKey(parameterValue.DomainKey);
            if (paramValue == null)
            {
                parameterValues.Add(parameterValue);
            }
            else
            {
                parameterValue = paramValue;
            }

            // A price of double.MaxValue skips both conversions and is stored as is.
            if (price.HasValue && price != double.MaxValue)
            {
                price = unitPriceConverter.ConvertFromUnitToUnit(price, evaluationOptimizationPriceUnitWeightId, priceWeightUnitId);
            }

            parameterValue.VisualValue = price;

            if (price.HasValue && price != double.MaxValue)
            {
                price = unitPriceConverter.ConvertValueFromUnitSystemToBase(price);
                price = unitPriceConverter.ConvertValueFromBaseToUnitSystem(price, overrideCurrencyId: parameterValue.Parameter.CurrencyId);
            }

            parameterValue.Value = price;
        }
    }
}
