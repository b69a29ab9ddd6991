/*
 * Stores one of the three batch weight range settings (from, till or step) of the loading sheet,
 * chosen by enum name and converted from the user's unit system to base units.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaSetLoadingSheetBatchWeightRangeProperty))]
public class FormulaSetLoadingSheetBatchWeightRangeProperty : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        RequireCondition(!string.IsNullOrEmpty(args.EnumName), "Enum name must be filled in!");
        var unitConverterComposition = await Calculation.UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

        // The property is resolved from the supplied name and then compared by name with each
        // known range property.
        var loadingSheetProperty = BestmixLoadingSheetProperty.GetByName(args.EnumName);
        var fromTmillValue = args.Double;

        // A property other than these three is accepted but leaves the formula unchanged, and no
        // branch recalculates composition weights.
        if (loadingSheetProperty.Name == BestmixLoadingSheetProperty.BatchWeightFromProperty.Name)
            Entity.LoadingSheetBatchWeightFrom = unitConverterComposition.ConvertValueFromUnitSystemToBase(fromTmillValue);
        else if (loadingSheetProperty.Name == BestmixLoadingSheetProperty.BatchWeightTillProperty.Name)
            Entity.LoadingSheetBatchWeightTill = unitConverterComposition.ConvertValueFromUnitSystemToBase(fromTmillValue);
        else if (loadingSheetProperty.Name == BestmixLoadingSheetProperty.BatchWeightStepProperty.Name)
            Entity.LoadingSheetBatchWeightStep = unitConverterComposition.ConvertValueFromUnitSystemToBase(fromTmillValue);

        return FunctionResponse.Ok();

    }
}
