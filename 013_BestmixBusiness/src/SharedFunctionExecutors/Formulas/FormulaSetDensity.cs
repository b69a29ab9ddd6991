using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    /// <summary>
    /// Sets the formula density through the density helper and then re-runs the composition
    /// follow-up.
    /// </summary>
    [ExecutesSharedFunction("FormulaSetDensity")]
    public class FormulaSetDensity : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var density = args.Double;
            var densityHelper = new DensityHelper(BusinessServices);
            await densityHelper.SetDensity(Entity, density);
            var formulaHelper = new FormulaHelper(BusinessServices);
            // Do not base the invalidation upon the return value of setDensity.
            // Entity.Density did not change, but other properties of the Ration did (PriceKgDmProduct and CostOfGoodsKgDmProduct).
            await formulaHelper.AfterChangedComposition(Entity);
            return FunctionResponse.Ok();
        }
    }
}
