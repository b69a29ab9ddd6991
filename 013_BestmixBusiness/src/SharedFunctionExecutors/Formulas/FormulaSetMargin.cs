/*
 * Stores a margin entered in matrix currency on a formula: the visible value as given and Margin
 * converted to base currency, after which the price-dependent values are recalculated.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaSetMargin", false)]
    public class FormulaSetMargin : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var marginInMatrixCurrency = args.Double;
            // A missing flag counts as true, so the financial equation runs unless false is passed
            // explicitly.
            var executeFinancialEquation = args.Bool != false;

            Entity.VisualMargin = marginInMatrixCurrency;

            var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);

            // Margin ist immer in Base Currency
            Entity.Margin = await formulaCalculatePricesHelper.ConvertVisualCost2Base(marginInMatrixCurrency);

            await formulaCalculatePricesHelper.AfterPriceChange(Entity, executeFinancialEquation);


            return FunctionResponse.Ok();
        }
    }
}
