/*
 * Sets a formula's production cost from a visual amount. It stores the visual value, converts it
 * to a base value with the prices helper, and then runs the helper's after-price-change step,
 * optionally including the financial equation.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaSetProductionCost))]
    public class FormulaSetProductionCost : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            double? visualProductionCost = args.Double;
            bool executeFinancialEquation = args.Bool ?? true; // default executeFinancialEquation to true

            Entity.VisualProductionCost = visualProductionCost;

            var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);

            // The conversion runs before AfterPriceChange, so that step sees the new base cost. A
            // null argument is passed through to the conversion as it stands.
            Entity.ProductionCost = await formulaCalculatePricesHelper.ConvertVisualCost2Base(visualProductionCost);

            await formulaCalculatePricesHelper.AfterPriceChange(Entity, executeFinancialEquation);

            return FunctionResponse.Ok();
        }
    }
}
