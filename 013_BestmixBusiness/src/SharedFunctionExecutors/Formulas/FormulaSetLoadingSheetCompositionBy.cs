/*
 * Switches how the loading sheet composition is determined, using the enum chosen by name, and
 * then recalculates the loading sheet composition weights.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaSetLoadingSheetCompositionBy))]
    public class FormulaSetLoadingSheetCompositionBy : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            RequireCondition(!string.IsNullOrEmpty(args.EnumName), "Enum name must be filled in!");
            var loadingSheetComposition = BestmixLoadingSheetCompositionBy.GetByName(args.EnumName);
            var result = SetEnum(e => e.LoadingSheetCompositionByName, loadingSheetComposition);
            // Every row's manual-input flag is cleared before the recalculation runs, so no row is
            // still marked as entered by hand under the new mode.
            Entity.LoadingSheetComposition.ForEach(c => c.ManualInputByUser = false);

            var formulaCalculateLoadingSheetCompositionWeightsHelper = new FormulaCalculateLoadingSheetCompositionWeightsHelper(BusinessServices);
            await formulaCalculateLoadingSheetCompositionWeightsHelper.CalculateLoadingSheetCompositionWeights(Entity);

            // Returns the response produced by SetEnum rather than a fresh Ok.
            return result;
        }
    }
}
