/*
 * Switches a feeding sheet's balanced-total constraint type between absolute and relative. It
 * rescales the stored minimum and maximum so that the number shown to the user stays the same. The
 * factor is built in two halves. The first half turns the stored value into its visual number
 * under the old type: base-to-unit for absolute, times 100 for relative. The second half turns
 * that visual number back into a stored value under the new type: unit-to-base for absolute, times
 * 0.01 for relative.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors;

[ExecutesSharedFunction(nameof(SetFeedingSheetBalancedConstraintType))]
public class SetFeedingSheetBalancedConstraintType : BestmixSharedFunctionExecutor<IHasFeedingSheet>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var totalBalancedConstraintType = BestmixFormulaMaterialConstraintType.GetByName(args.EnumName!);

        var factor = 0.0;

        // The old type has to be read before SetEnum changes it, because the check after SetEnum
        // reads the new type.
        var wasAbsoluteConstraintType = Entity.TotalBalancedConstraintType.IsAbsoluteConstraint();

        if (wasAbsoluteConstraintType)
        {
            factor = (await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices)).ConvertValueFromBaseToUnitSystem(1)!.Value;
        }
        else
        {
            factor = 100;
        }

        // Worked case: going from relative to relative gives a factor of 100 × 0.01 = 1, so the
        // stored limits are left unchanged.
        var result = SetEnum(x => x.TotalBalancedConstraintTypeName, totalBalancedConstraintType);

        if (Entity.TotalBalancedConstraintType.IsAbsoluteConstraint())
        {
            factor *= (await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices)).ConvertValueFromUnitSystemToBase(1)!.Value;
        }
        else
        {
            factor *= 0.01;

        }

        Entity.TotalBalancedMinimum = Entity.TotalBalancedMinimum * factor;
        Entity.TotalBalancedMaximum = Entity.TotalBalancedMaximum * factor;

        await Task.FromResult(true);

        return result;

    }


}
