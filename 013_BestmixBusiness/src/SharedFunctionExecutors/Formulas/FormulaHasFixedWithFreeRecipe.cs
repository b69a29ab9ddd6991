/*
 * Returns a boolean telling whether FormulaHelper.HasFixedWithFreeFormula holds for the formula
 * entity.
 */
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [Norrorel.Framework.Attributes.ExecutesSharedFunctionAttribute("FormulaHasFixedWithFreeRecipe", false)]
    public class FormulaHasFixedWithFreeRecipe : BestmixSharedFunctionExecutor<Formula>
    {
        #region Execution methods

        public override async Task<Norrorel.Framework.Core.FunctionResponse> Execute(Norrorel.Framework.Core.FunctionArgument args)
        {
            // This await only fits the async signature; the check itself runs synchronously.
            await Task.CompletedTask;
            // The same entity is passed as both arguments.
            var res = FormulaHelper.HasFixedWithFreeFormula(Entity, Entity);
            return Norrorel.Framework.Core.FunctionResponse.Ok().WithBool(res);
        }

        #endregion
    }
}
