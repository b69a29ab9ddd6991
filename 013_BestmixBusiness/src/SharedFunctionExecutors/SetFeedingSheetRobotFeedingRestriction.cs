/*
 * Stores a user-entered robot-feeding limit (per-feeding or total, minimum or maximum) on a
 * feeding sheet, turning the visual number into the stored value. The string argument picks the
 * field. The double argument is the value shown to the user.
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

[ExecutesSharedFunction(nameof(SetFeedingSheetRobotFeedingRestriction))]
public class SetFeedingSheetRobotFeedingRestriction : BestmixSharedFunctionExecutor<IHasFeedingSheet>
{

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var field = args.String!;
        var visualValue = args.Double;

        var factor = 0.0;
        // The scale is chosen by the balanced-total constraint type; no separate robot-feeding
        // type is read. Absolute means unit-to-base conversion. Relative means multiplying by
        // 0.01, so an entry of 40 is stored as 0.4.
        var wasAbsoluteConstraintType = Entity.TotalBalancedConstraintType.IsAbsoluteConstraint();

        if (wasAbsoluteConstraintType)
        {
            factor = (await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices)).ConvertValueFromUnitSystemToBase(1)!.Value;
        }
        else
        {
            factor = 0.01;

        }

        // The case labels are the visual property names, while each case writes the matching
        // stored property.
        switch (field)
        {
            case nameof(IHasFeedingSheet.RobotFeedingVisualMinimum):
                Entity.RobotFeedingMinimum = visualValue * factor;
                break;
            case nameof(IHasFeedingSheet.RobotFeedingVisualMaximum):
                Entity.RobotFeedingMaximum = visualValue * factor;
                break;
            case nameof(IHasFeedingSheet.RobotFeedingVisualTotalMinimum):
                Entity.RobotFeedingTotalMinimum = visualValue * factor;
                break;
            case nameof(IHasFeedingSheet.RobotFeedingVisualTotalMaximum):
                Entity.RobotFeedingTotalMaximum = visualValue * factor;
                break;
            // Unknown field names throw before anything is assigned.
            default:
                throw new NorrorelException(NorrorelExceptionCode.ApiFunction, "Could not find the feeding sheet field given in the arguments.");

        }

        return FunctionResponse.Ok();
    }
}
