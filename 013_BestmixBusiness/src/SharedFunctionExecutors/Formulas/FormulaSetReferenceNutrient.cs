/*
 * Changes the formula's reference nutrient by delegating to the general SetReferenceNutrient
 * shared function. When formulating as a concentrate, it copies the nutrient and its value into
 * the concentrate sub-formula. It then recalculates visual amounts, cleans up reference-nutrient
 * constraints, recalculates the needed analysis and marks the optimization invalid, but only when
 * the formula had, or now has, a valid reference nutrient and value.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using System.Linq; // Needed for FirstOrDefault

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaSetReferenceNutrient))]
    public class FormulaSetReferenceNutrient : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Read before the change, so that removing a valid reference nutrient still triggers
            // recalculation: valid before and invalid after gives true || false, which is true.
            var hadValidReferenceNutrientAndValue = Entity.HasValidReferenceNutrientAndValue;

            var ret = await ExecuteSharedFunction(Domain.SharedFunctions.SharedFunction.SetReferenceNutrient, args);

            if (Entity.FormulateAsConcentrate)
            {
                // Set the same reference nutrient and value in the margin calculator sub formula
                var marginCalculatorConstraint = Entity.MaterialConstraints.FirstOrDefault(x => x.IsConcentrate);
                // Only the first constraint flagged IsConcentrate is used. Without one, the
                // sub-formula copy is skipped.
                if (marginCalculatorConstraint != null)
                {
                    // The sub-formula must be a Formula for this cast. The Id and value are copied
                    // from Entity after the delegated call has updated them.
                    var marginCalculatorFormula = (Domain.DomainObjects.Formulas.Formula)Entity.GetSubFormula(marginCalculatorConstraint.MaterialTypedId);
                    marginCalculatorFormula.ReferenceNutrientId = Entity.ReferenceNutrientId;
                    marginCalculatorFormula.ReferenceNutrientValue = Entity.ReferenceNutrientValue;
                }
            }

            if (hadValidReferenceNutrientAndValue || Entity.HasValidReferenceNutrientAndValue) // is Also calculated in shared function FormulaSetComposition
            {
                var fh = new FormulaHelper(BusinessServices);
                var cah = new FormulaCalculateCompositionAmountsHelper(BusinessServices, fh);
                var formulaCache = Entity.FormulaRelatedData.FormulaCache;
                await cah.CalculateVisualAmountsMain(Entity, formulaCache, true); // Only needed when there is a reference nutrient

                // Cleanup runs after amounts are recalculated and before analysis, so the analysis
                // uses the cleaned constraints.
                new SharedFormulaHelper(ApplicationSettings).CleanupReferenceNutrientConstraints(Entity, true);

                await fh.CalculateAnalysis(Entity, formulaCache, FormulaHelper.CalculateAnalysisMode.Needed);

                // Marked invalid last, after all recalculation.
                fh.SetOptimizationInvalid(Entity, null);
            }
            // The delegated function's response is returned unchanged, whether or not
            // recalculation ran.
            return ret;
        }
    }
}
