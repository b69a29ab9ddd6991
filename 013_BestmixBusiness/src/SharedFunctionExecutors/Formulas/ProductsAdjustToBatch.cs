/*
 * After a product's visual batch weight has been edited, spreads the change back over a chosen set
 * of materials so the batch returns to its earlier weight. Each chosen material absorbs a share of
 * the difference in proportion to its current rounded weight. The new batch weight is then applied
 * through BatchWeightHelper, relative amounts are rebuilt from the new weights, and the product is
 * recalculated. If the argument asks for it, evaluation and financial equations then run over all
 * products.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("ProductAdjustToBatch")]
    public class ProductsAdjustToBatch : BestmixSharedFunctionExecutor<RecipeBase>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var adjustToBatchArgs = args.Json.FromJson<FormulaAdjustToBatchArg>();

            // First throws if no product has the selected id.
            var selectedProduct = Entity.Products.First(x => x.Id == adjustToBatchArgs.SelectedProductId);

            var batchDifference = selectedProduct.VisualBatchWeight - adjustToBatchArgs.OriginalVisualBatchWeight;
            // Nothing needs to change when the weight is unchanged or no materials were chosen to
            // absorb the difference.
            if (batchDifference == 0 || adjustToBatchArgs.MaterialsToAdjust.IsNullOrEmpty())
            {
                return FunctionResponse.Ok();
            }

            var formulaExtraIngredientsHelper = new FormulaExtraIngredientsHelper(BusinessServices, null, selectedProduct);

            // This query is deferred and enumerated twice, by Sum and by the loop. Changing
            // weights in between does not alter which lines match, because the filter uses
            // MaterialTypedId only.
            var selectedMaterialCompositions = selectedProduct.Composition.Where(x => adjustToBatchArgs.MaterialsToAdjust.Contains(x.MaterialTypedId));
            // If the chosen materials add up to zero weight, there is no share to spread, so the
            // product is left as it is.
            var totalAddedAmount = selectedMaterialCompositions.Sum(x => x.VisualRoundedWeight);
            if (totalAddedAmount == 0)
            {
                return FunctionResponse.Ok();
            }

            foreach (var composition in selectedMaterialCompositions)
            {
                // The total is fixed before the loop, so shares come from the old weights. For
                // example, weights 30 and 10 (total 40) with a difference of 8 give shares 0.75
                // and 0.25. They drop by 6 and 2 to 24 and 8, and the batch weight falls by the
                // full 8.
                var percentage = composition.VisualRoundedWeight / totalAddedAmount;
                composition.VisualRoundedWeight -= percentage * batchDifference;
            }

            selectedProduct.VisualBatchWeight -= batchDifference;

            var batchWeightHelper = new BatchWeightHelper(BusinessServices);
            await batchWeightHelper.SetBatchWeight(selectedProduct, selectedProduct.VisualBatchWeight);

            foreach (var composition in selectedProduct.Composition)
            {
                // The relative amount is weight divided by batch weight, read after SetBatchWeight
                // has run. For example, 24 in a batch of 100 gives 0.24.
                composition.AmountAbsolute = composition.VisualRoundedWeight / selectedProduct.VisualBatchWeight;
            }

            // recalculate ForFormulaSortingValues if needed and HasScrapSelectableMaterials for that product
            await formulaExtraIngredientsHelper.RecalculateProduct();

            // Equations run only when requested, and over every product of the entity rather than
            // just the adjusted one.
            var equationFieldsToRun = new List<string>();
            if (adjustToBatchArgs.AutomaticRunEvaluationEquation)
            {
                equationFieldsToRun.Add(nameof(Recipe.EvaluationEquationId));
            }

            if (adjustToBatchArgs.AutomaticRunFinancialEquation)
            {
                equationFieldsToRun.Add(nameof(Recipe.FinancialEquationId));
            }

            if (equationFieldsToRun.Any())
            {
                var recipeProductExecuteEquationHelper = new RecipeProductExecuteEquationHelper(BusinessServices);
                await recipeProductExecuteEquationHelper.ExecuteProductEquation(Entity.Products, equationFieldsToRun);
            }

            return FunctionResponse.Ok();
        }
    }
}
