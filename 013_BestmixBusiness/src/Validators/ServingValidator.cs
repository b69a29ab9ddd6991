/*
 * Validates a serving. A portion is always required, and the dilutor id, weight and unit become
 * required once a dilutor type name is set.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators;

public class ServingValidator : Validator<Serving>
{
    public ServingValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddDefaultRules();
        AddRule(x => x.PortionId, ValidatePortion);
        // Each dilutor rule runs on its own, so a serving with a type name and nothing else set
        // gets three RequiredValue errors.
        AddRule(x => x.DilutorId, ValidateDilutor);
        AddRule(x => x.WeightDilutor, ValidateWeightDilutor);
        AddRule(x => x.UnitId, ValidateUnitDilutor);
    }

    private TokenWithParameters ValidatePortion(Serving entity)
    {
        // A null PortionId fails with RequiredValue whatever else is filled in.
        if (!entity.PortionId.HasValue)
        {
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        return null;
    }

    private TokenWithParameters ValidateDilutor(Serving entity)
    {
        // A null or empty DilutorTypeName means no dilutor, so the field may stay empty. The
        // weight and unit rules use the same check.
        if (entity.DilutorTypeName.IsNotNullOrEmpty())
        {
            if (!entity.DilutorId.HasValue)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
        }

        return null;
    }

    private TokenWithParameters ValidateWeightDilutor(Serving entity)
    {
        if (entity.DilutorTypeName.IsNotNullOrEmpty())
        {
            if (!entity.WeightDilutor.HasValue)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
        }

        return null;
    }

    /// <summary>
    /// This rule is registered on UnitId but requires the unit only when a dilutor type is set, so
    /// with no dilutor a null UnitId passes.
    /// </summary>
    private TokenWithParameters ValidateUnitDilutor(Serving entity)
    {
        if (entity.DilutorTypeName.IsNotNullOrEmpty())
        {
            if (!entity.UnitId.HasValue)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
        }

        return null;
    }
}
