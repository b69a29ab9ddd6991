/*
 * Marks the formula's missing ingredient prices as accepted through FormulaCalculatePricesHelper,
 * then runs the helper's after-price-change step with false.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaAcceptMissingIngredientPrices")]
    public class FormulaAcceptMissingIngredientPrices : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var service = new FormulaCalculatePricesHelper(BusinessServices);
            service.AcceptMissingPrices(Entity);

            // This step runs after AcceptMissingPrices, so it works on the entity in its accepted
            // state.
            await service.AfterPriceChange(Entity, false);

            return FunctionResponse.Ok();
        }
    }
}
