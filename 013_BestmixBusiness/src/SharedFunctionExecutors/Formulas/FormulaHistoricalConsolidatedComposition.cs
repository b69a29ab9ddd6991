/*
 * Returns the formula's historical composition, consolidated into rows by
 * ConsolidatedCompositionRowHelper, serialized as a JSON object in an Ok response.
 */
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [Norrorel.Framework.Attributes.ExecutesSharedFunctionAttribute("FormulaHistoricalConsolidatedComposition", false)]
    public class FormulaHistoricalConsolidatedComposition : BestmixSharedFunctionExecutor<Formula>
    {

        public override async Task<Norrorel.Framework.Core.FunctionResponse> Execute(Norrorel.Framework.Core.FunctionArgument args)
        {

            // This await completes at once and only keeps the method asynchronous before the real
            // await below.
            await Task.FromResult(true);
            ConsolidatedCompositionRowHelper<ConsolidatedCompositionRow> consolidatedCompositionRowHelper = new(BusinessServices);
            List<ConsolidatedCompositionRow> formulaConsolidatedCompositionRowHistoricals =
                await consolidatedCompositionRowHelper.ConsolidateHistoricalCompositionWithHasExtraConstraints(Entity, true);

            var response = Norrorel.Framework.Core.FunctionResponse.Ok(new Norrorel.Framework.Core.FunctionArgument().WithJsonObject(formulaConsolidatedCompositionRowHistoricals));
            return response;
        }
    }


}
