/*
 * Requires a unit and a portion weight, unless the portion is sized by reference-nutrient quantity
 * or by total weight.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators
{
    public class PortionValidator : Validator<Portion>
    {
        public PortionValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            AddDefaultRules();
            
            AddRule(x => x.Unit, ValidatePortionUnit);
            AddRule(x => x.PortionWeight, ValidatePortionWeight);
        }

        private TokenWithParameters? ValidatePortionUnit(Portion entity)
        {
            // Either flag alone exempts the unit. For example, UseTotalWeight true with no UnitId
            // passes.
            if (!entity.UnitId.HasValue && !entity.UseQuantityOfReferenceNutrient && !entity.UseTotalWeight)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
            return null;
        }

        private TokenWithParameters? ValidatePortionWeight(Portion entity)
        {
            // The same exemption applies as for the unit, so with neither flag set, a portion
            // missing both values fails both rules.
            if (!entity.PortionWeight.HasValue && !entity.UseQuantityOfReferenceNutrient && !entity.UseTotalWeight)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
            return null;
        }
    }
}
