/*
 * Stores a user-entered balanced-total limit on a feeding sheet, turning the visual number into
 * the stored value. The string argument names the visual minimum or maximum field. The double
 * argument is the value the user entered.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Business.SharedFunctionExecutors;

[ExecutesSharedFunction(nameof(SetFeedingSheetBalancedRestriction))]
public class SetFeedingSheetBalancedRestriction : BestmixSharedFunctionExecutor<IHasFeedingSheet>
{

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var field = args.String!;
        var visualValue = args.Double;

        var factor = 0.0;
        // For an absolute constraint the value is converted from the unit system to base. For a
        // relative one the percentage is divided by 100, so an entry of 25 is stored as 0.25.
        var wasAbsoluteConstraintType = Entity.TotalBalancedConstraintType.IsAbsoluteConstraint();

        if (wasAbsoluteConstraintType)
        {
            factor = (await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices)).ConvertValueFromUnitSystemToBase(1)!.Value;
        }
        else
        {
            factor = 0.01;

        }

        // The case labels are the visual property names, but each case writes the matching stored
        // property.
        switch (field)
        {
            case nameof(IHasFeedingSheet.TotalBalancedVisualMinimum):
                Entity.TotalBalancedMinimum = visualValue * factor;
                break;
            case nameof(IHasFeedingSheet.TotalBalancedVisualMaximum):
                Entity.TotalBalancedMaximum = visualValue * factor;
                break;
            // Any other field name is rejected, and the entity is left untouched.
            default:
                throw new NorrorelException(NorrorelExceptionCode.ApiFunction, "Could not find the feeding sheet field given in the arguments.");

        }

        return FunctionResponse.Ok();
    }
}
