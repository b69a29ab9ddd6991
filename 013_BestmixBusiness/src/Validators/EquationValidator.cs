/*
 * Validates an Equation with default rules plus two conditional requirements: CurrencyId must be
 * set when HasCurrency is true, and PriceWeightUnitId must be set when HasPriceWeightUnit is true.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators
{
    public class EquationValidator : Validator<Equation>
    {
        public EquationValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            AddDefaultRules();

            AddRule(x => x.CurrencyId, ValidateCurrency);
            AddRule(x => x.PriceWeightUnitId, ValidatePriceWeightUnit);
        }

        private TokenWithParameters ValidateCurrency(Equation entity)
        {
            // Null and 0 both count as missing; e.g. HasCurrency true with CurrencyId 0 gives
            // RequiredValue, while HasCurrency false returns null whatever CurrencyId holds.
            if(entity.HasCurrency && (!entity.CurrencyId.HasValue || entity.CurrencyId == 0))
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
            return null;
        }

        private TokenWithParameters ValidatePriceWeightUnit(Equation entity)
        {
            // Same null-or-zero test as the currency check, gated by HasPriceWeightUnit.
            if(entity.HasPriceWeightUnit && (!entity.PriceWeightUnitId.HasValue || entity.PriceWeightUnitId == 0))
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
            return null;
        }
    }
}
