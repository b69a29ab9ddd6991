/*
 * Sets the formula's reference nutrient value by delegating to SetReferenceNutrientValue, then
 * mirrors the nutrient and value into the concentrate sub-formula when formulating as a
 * concentrate. Unlike the nutrient setter, it always recalculates visual amounts (including the
 * external sum formula), cleans up reference-nutrient constraints, recalculates the needed
 * analysis and marks the optimization invalid.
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
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaSetReferenceNutrientValue))]
    public class FormulaSetReferenceNutrientValue : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Runs first so that Entity already holds the new value when it is copied below.
            var ret = await ExecuteSharedFunction(Domain.SharedFunctions.SharedFunction.SetReferenceNutrientValue, args);

            if (Entity.FormulateAsConcentrate)
            {
                // Set the same reference nutrient and value in the margin calculator sub formula
                var marginCalculatorConstraint = Entity.MaterialConstraints.FirstOrDefault(x => x.IsConcentrate);
                if (marginCalculatorConstraint != null)
                {
                    // The first IsConcentrate constraint's sub-formula must be a Formula for this
                    // cast.
                    var marginCalculatorFormula = (Domain.DomainObjects.Formulas.Formula)Entity.GetSubFormula(marginCalculatorConstraint.MaterialTypedId);
                    marginCalculatorFormula.ReferenceNutrientId = Entity.ReferenceNutrientId;
                    marginCalculatorFormula.ReferenceNutrientValue = Entity.ReferenceNutrientValue;
                }
            }
            var fh = new FormulaHelper(BusinessServices);
            var cah = new FormulaCalculateCompositionAmountsHelper(BusinessServices, fh);
            var formulaCache = Entity.FormulaRelatedData.FormulaCache;
            await cah.CalculateVisualAmountsMain(Entity, formulaCache, true);
            // Runs after the main visual amounts, so it starts from the amounts just recalculated.
            await cah.CalculateVisualAmountsExternalSumFormula(Entity, null);

            new SharedFormulaHelper(ApplicationSettings).CleanupReferenceNutrientConstraints(Entity, true);

            // Analysis follows the constraint cleanup, so it sees the cleaned constraints.
            await new FormulaHelper(BusinessServices).CalculateAnalysis(Entity, formulaCache, FormulaHelper.CalculateAnalysisMode.Needed);

            fh.SetOptimizationInvalid(Entity, null);

            // Returns the delegated function's response unchanged.
            return ret;
        }
    }
}
