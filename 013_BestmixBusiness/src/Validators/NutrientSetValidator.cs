/*
 * Validates NutrientSet entities with the default rules plus one rule on
 * PerSelectedAnimalTypeValues that relies on the entity's own min/max check.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators
{
    public class NutrientSetValidator : Validator<NutrientSet>
    {
        public NutrientSetValidator(ICanExecuteApiFunction canExecuteApiFunction)
            : base(canExecuteApiFunction)
        {
            AddDefaultRules();

            AddRule(x => x.PerSelectedAnimalTypeValues, ValidateSelectedAnimalTypeValues);
        }

        /// <summary>
        /// Any min/max error is reported with the generic RequiredValue token; no errors returns
        /// null, which means valid.
        /// </summary>
        private TokenWithParameters ValidateSelectedAnimalTypeValues(NutrientSet nutrientSet)
        {
            if (nutrientSet.HasSelectedAnimalTypeValuesMinMaxErrors())
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
            return null;
        }

    }
}
