/*
 * Merges the sub-recipes and products passed in the JSON argument into the formula entity and then
 * recalculates the formula. Included products are kept only if they are RecipeBase instances, and
 * they follow the recipes in one combined list. That list drives the merge, the related-formula
 * update and the absolute amount calculation. After the merge, prices are swapped in if supplied
 * and unused materials are cleaned up. Related data is then refreshed, so the formula cache read
 * afterwards is current for the amount, analysis, price and equation steps.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaUpdateIncludedFormulas", false)]
public class FormulaUpdateIncludedFormulas : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var formulaUpdateIncludedFormulasArg = args.Json.FromJson<FormulaUpdateIncludedFormulasArg>();
        var formulaHelper = new FormulaHelper(BusinessServices);

        var includedSubFormulas = formulaUpdateIncludedFormulasArg.IncludedRecipes
            .Concat(formulaUpdateIncludedFormulasArg.IncludedProducts.OfType<RecipeBase>()).ToList();

        foreach (var includedSubFormula in includedSubFormulas)
        {
            // A percentual entry without an absolute composition is converted to amounts before it
            // is matched, so whichever object ends up in the entity carries absolute amounts.
            if (includedSubFormula.IsPercentual && !includedSubFormula.HasAbsoluteComposition)
            {
                formulaHelper.ConvertAmount2AmountRecipe(includedSubFormula);
            }

            // Matching is by typed id. When there is no match, the incoming object itself is added
            // to the collection for its runtime type. An object that is neither Recipe nor Product
            // is added to neither collection, but its visual weights are still cleared below.
            var existingSubRecipe = Entity.IncludedSubFormulas.FirstOrDefault(x => x.GetTypedId() == includedSubFormula.GetTypedId());
            if (existingSubRecipe == null)
            {
                existingSubRecipe = includedSubFormula;
                if (includedSubFormula is Recipe includedSubRecipe)
                {
                    Entity.IncludedSubRecipes.Add(includedSubRecipe);
                }
                else if (includedSubFormula is Product includedSubProduct)
                {
                    Entity.IncludedSubProducts.Add(includedSubProduct);
                }
            }
            else if (existingSubRecipe.ModifiedOn <= includedSubFormula.ModifiedOn)
            {
                // This branch runs only when the incoming copy is not older. Equal timestamps
                // still overwrite, but only a strictly newer Recipe has its pending change for
                // that id removed.
                if (includedSubFormula is Recipe && (includedSubFormula.ModifiedOn > existingSubRecipe.ModifiedOn))
                {
                    Entity.SubFormulaChanges.RemoveChange(includedSubFormula.GetTypedId());
                }

                // Snapshot times are detached before OverwriteFrom and put back afterwards, so the
                // overwrite cannot replace them.
                var snapshotTimes = existingSubRecipe.SnapshotTimes;
                existingSubRecipe.SnapshotTimes = null;

                // Ensure that related data is not overwritten, as this should
                // only be calculated from the database.
                var productData = existingSubRecipe.FormulaRelatedData?.ProductData;

                includedSubFormula.InitializeInternalLists();
                existingSubRecipe.OverwriteFrom(includedSubFormula, false);
                existingSubRecipe.SnapshotTimes = snapshotTimes;

                // Product data saved before the overwrite is restored only if it was non-null;
                // otherwise whatever OverwriteFrom copied in stays.
                if (productData != null)
                {
                    existingSubRecipe.FormulaRelatedData.ProductData = productData;
                }
            }

            // This runs for every entry, whether it was added, overwritten or left alone because
            // the existing copy was newer.
            existingSubRecipe.Composition.ForEach(x => x.VisualRoundedWeight = null);
        }

        var relatedFormulasHelper = CreateRelatedFormulasHelper.Create(BusinessServices);
        // Only entries with CloneFromId equal to zero update related formulas, and the calls are
        // awaited one at a time.
        foreach (var newSubFormula in includedSubFormulas.Where(x => x.CloneFromId == 0))
        {
            await relatedFormulasHelper.UpdateRelatedFormulas(Entity, newSubFormula.GetTypedId(), true, false);
        }

        // When no prices are supplied, both the current prices and the removed prices stay
        // unchanged.
        if (formulaUpdateIncludedFormulasArg.Prices != null)
        {
            var existingPrices = Entity.Prices;
            Entity.Prices = formulaUpdateIncludedFormulasArg.Prices.Clone();

            // The flag is copied from old prices that share a DomainKey with a new price; new
            // prices without such a match keep the value from the clone.
            Entity.Prices.Join(existingPrices, x => x.DomainKey, x => x.DomainKey, (x, y) => new { x, y })
              .ForEach(x => x.x.HasAcceptedMissingPrice = x.y.HasAcceptedMissingPrice);

            Entity.RemovedPrices = formulaUpdateIncludedFormulasArg.RemovedPrices.Clone();
        }

        Bestmix.Domain.Helpers.SharedFormulaHelper.CleanupUnusedMaterials(Entity, true);
        await formulaHelper.RefreshFormulaRelatedData(Entity, true);

        var utils = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
        await utils.CalculateAmountsAbsolute(Entity, includedSubFormulas.Select(x => x.GetTypedId()));
        await utils.CalculateVisualAmountsFormulaAndSubRecipes(Entity);
        // The cache is read only after RefreshFormulaRelatedData, and the same instance feeds the
        // main visual amounts and the analysis.
        var formulaCache = Entity.FormulaRelatedData.FormulaCache;
        await utils.CalculateVisualAmountsMain(Entity, formulaCache, true);
        await utils.CalculateVisualAmountsExternalSumFormula(Entity);
        await new FormulaHelper(BusinessServices).CalculateAnalysis(Entity, formulaCache);

        var calculatePriceHelper = new FormulaCalculatePricesHelper(BusinessServices, null, null);
        await calculatePriceHelper.UpdatePriceData(Entity, true);
        await calculatePriceHelper.CalculatePrices(Entity);
        await formulaHelper.RunEquations(Entity, formulaUpdateIncludedFormulasArg.AutomaticRunEvaluationEquation, formulaUpdateIncludedFormulasArg.AutomaticRunFinancialEquation);

        // The result flag is true only when the formula has an evaluation equation id and
        // automatic evaluation was requested.
        return FunctionResponse.Ok(new ExecutedFormulaFunctionResult(Entity.EvaluationEquationId.HasValue && formulaUpdateIncludedFormulasArg.AutomaticRunEvaluationEquation));
    }
}
