/*
 * Validates PackagingSet entities with the default rules plus a check that a weight comes with a
 * unit.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators
{
    public class PackagingSetValidator : Validator<PackagingSet>
    {
        public PackagingSetValidator(ICanExecuteApiFunction canExecuteApiFunction)
            : base(canExecuteApiFunction)
        {
            AddDefaultRules();

            AddRule(x => x.WeightUnitId, ValidateWeightUnit);
        }

        /// <summary>
        /// Weight 25 with no WeightUnitId yields RequiredValue; a unit without a weight, or
        /// neither, passes.
        /// </summary>
        private TokenWithParameters ValidateWeightUnit(PackagingSet entity)
        {
            if (entity.Weight.HasValue && !entity.WeightUnitId.HasValue)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
            return null;
        }

    }
}
