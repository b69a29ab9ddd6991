/*
 * Stores a loading sheet weight typed by the user for one material row, converted from the unit
 * system to base units and marked as manual input. All loading sheet weights of the formula are
 * then recalculated.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetLoadingSheetCompositionWeight", false)]
public class FormulaSetLoadingSheetCompositionWeight : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var materialTypedId = args.TypedId;
        var isConcentrate = args.Bool ?? false;
        var weight = args.Double;

        // Only rows whose key has both extra flags false can match; when none matches nothing is
        // stored, yet the recalculation below still runs.
        var materialRow = Entity.LoadingSheetComposition.GetByDomainKey(new LoadingSheetCompositionRow(materialTypedId, isConcentrate, false, false).DomainKey);
        if (materialRow != null)
        {
            var converter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

            materialRow.ManualInputByUser = true;
            materialRow.WeightCalculated = converter.ConvertValueFromUnitSystemToBase(weight);
        }

        var calcHelper = new FormulaCalculateLoadingSheetCompositionWeightsHelper(BusinessServices);
        await calcHelper.CalculateLoadingSheetCompositionWeights(Entity);

        return FunctionResponse.Ok();
    }
}
