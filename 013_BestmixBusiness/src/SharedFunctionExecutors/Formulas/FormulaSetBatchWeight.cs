/*
 * Sets a formula's batch weight by delegating to the generic SetBatchWeight shared function. It
 * then copies the weight to an included concentrate sub formula where one applies and, unless told
 * not to, recalculates. Visual composition amounts are rebuilt only when the formula works on
 * batch weight, or uses the rounding factor as step value, or the threshold as production minimum.
 * Rounded weights are recalculated in every calculating run.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Attributes;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;

[ExecutesSharedFunction("FormulaSetBatchWeight")]
public class FormulaSetBatchWeight : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        double? visualBatchWeight = args.Double;
        // Recalculation is on when the caller sends no flag.
        bool calculate = args.Bool ?? true;

        FunctionResponse ret = await this.ExecuteSharedFunction(SharedFunction.SetBatchWeight, this.Entity, args);
        // When the generic function fails, nothing further happens and its response is returned
        // unchanged.
        if (ret is { Success: true })
        {
            //assume the use of the formula should formulate with the concentrate
            if (this.Entity.FormulateAsConcentrate)
            {
                // A formula that has a ConcentrateRecipeId is skipped here; only an included
                // concentrate sub formula receives the copy.
                if (!this.Entity.ConcentrateRecipeId.HasValue)
                {
                    var concentrateRecipe = this.Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                    if (concentrateRecipe is not null)
                    {
                        concentrateRecipe.VisualBatchWeight = visualBatchWeight;
                        // BatchWeight is read from the formula after the generic function has set
                        // it, so the sub formula gets the same base value.
                        concentrateRecipe.BatchWeight = this.Entity.BatchWeight;
                    }
                }
            }

            if (calculate)
            {
                FormulaHelper helper = new(this.BusinessServices);
                helper.ApplyProductionProperties2Integer(new List<Formula>() { this.Entity });
                // Any one of the three conditions is enough to rebuild the visual amounts.
                if (helper.IsOnBatchWeight(this.Entity) ||
                    helper.UseRoundingFactorAsStepValue(this.Entity, this.Entity) ||
                    helper.UseThresholdAsProductionMinimum(this.Entity, this.Entity))
                {
                    FormulaCalculateCompositionAmountsHelper calculateAmountsHelper = new(this.BusinessServices, null);
                    await calculateAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(this.Entity);
                    // FormulaRelatedData must be set at this point, since it is read without a
                    // null check.
                    FormulaCache formulaCache = this.Entity.FormulaRelatedData.FormulaCache;
                    await calculateAmountsHelper.CalculateVisualAmountsMain(this.Entity, formulaCache, true);
                    await calculateAmountsHelper.CalculateVisualAmountsExternalSumFormula(this.Entity, (FormulaCache?)null);
                    // The changed amounts mark the current optimization result invalid.
                    helper.SetOptimizationInvalid(this.Entity);
                }

                FormulaCalculateProductionPropertiesHelper productionHelper = new(this.BusinessServices, this.Entity, this.Entity);
                await productionHelper.CalculateRoundedWeights((this.Entity as RecipeBase)?.ApplyProductionParameters);
            }
        }

        return ret;
    }
}
