/*
 * Recomputes a formula's derived data after its composition changes. AfterChangedComposition runs
 * in a fixed order: an optional evaporation factor, then visual and absolute amounts, rounded
 * weights and, for recipes, material weights. It finishes with analysis and prices, which end in
 * equation runs after an optional delay taken from a formula parameter. The file also resets
 * optimization status, renumbers material constraint sequences and routes single-formula analysis
 * calls into a list overload that builds its calculator data once. Every step works on the main
 * formula and its FormulaRelatedData.FormulaCache.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.Extensions;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.BatchProcessing;

namespace Bestmix.Business.Helpers
{
    public sealed partial class FormulaHelper
    {
        public double ApplyCompositionDisplayFactor(Formula mainFormula, Formula formula)
        {
            return FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(mainFormula, formula);
        }

        /// <summary>
        /// The attribute tells callers the result is non-null whenever visualAmount is non-null.
        /// </summary>
        [return: NotNullIfNotNull(nameof(visualAmount))]
        public double? ApplyFactor100(Formula mainFormula, Formula formula, double? visualAmount, bool apply = true)
        {
            return FormulaCompositionDisplayHelper.ApplyFactor100(mainFormula, formula, visualAmount, apply);
        }

        /// <summary>
        /// A null status falls back to Loaded, and sensitivity is cleared on the main formula and
        /// then on each included subformula.
        /// </summary>
        public void SetOptimizationInvalid(Formula mainFormula, BestmixFormulaOptimizationStatus optimizationStatus = null)
        {
            optimizationStatus ??= BestmixFormulaOptimizationStatus.Loaded;
            mainFormula.OptimizationStatus = optimizationStatus;
            this.ClearSensitivity(mainFormula);

            foreach (var subformula in mainFormula.IncludedSubFormulas)
            {
                // Each entry of IncludedSubFormulas must be a Formula; an entry of another type
                // throws InvalidCastException at this cast.
                ClearSensitivity((Formula)subformula);
            }
        }

        private void ClearSensitivity(Formula formula)
        {
        }

        private void ClearSensitivity(NutrientConstraintCollection nutrientConstraints)
        {
        }

        /// <summary>
        /// The steps run in sequence on the same formula and cache, so each later step sees the
        /// values the earlier ones wrote. When disableCalculateAnalysisAndPrices is true, amounts
        /// and weights are still recalculated.
        /// </summary>
        public async Task<FormulaEquationResultWrapper> AfterChangedComposition(Formula mainFormula, bool disableCalculateAnalysisAndPrices = false, bool automaticRunEvaluationEquation = true, bool automaticRunFinancialEquation = true)
        {
            if (mainFormula.HasEvaporationTill)
            {
                // Runs only for formulas with evaporation set, and before any amount calculation.
                await SetEvaporationFactor(mainFormula, mainFormula, mainFormula.FormulaRelatedData.FormulaCache, true);
            }

            var formulaCalculcurateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices, this);
            // Main visual amounts are computed first, then absolute amounts, then visual amounts
            // of the external sum formula, all with one helper instance.
            await formulaCalculcurateCompositionAmountsHelper.CalculateVisualAmountsMain(mainFormula, mainFormula.FormulaRelatedData.FormulaCache);
            await formulaCalculcurateCompositionAmountsHelper.CalculateAmounts(mainFormula);
            await formulaCalculcurateCompositionAmountsHelper.CalculateVisualAmountsExternalSumFormula(mainFormula);

            var formulaCalculcurateProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(_businessServices, mainFormula, mainFormula);
            // A formula that is not a RecipeBase passes null for the production parameters.
            await formulaCalculcurateProductionPropertiesHelper.CalculateRoundedWeights((mainFormula as RecipeBase)?.ApplyProductionParameters, false);
            if (mainFormula is RecipeBase mainRecipe)
            {
                var materialWeightHelper = new MaterialWeightHelper(_businessServices);
                await materialWeightHelper.CalculateAndVisualizeMaterialWeight(mainRecipe);
            }

            if (!disableCalculateAnalysisAndPrices)
            {
                return await this.CalculateAnalysisAndPrices(mainFormula, automaticRunEvaluationEquation, automaticRunFinancialEquation, true);
            }
            // An empty wrapper is returned when analysis and prices are disabled.
            return new FormulaEquationResultWrapper();
        }

        /// <summary>
        /// Analysis is calculated before prices. The active product is refreshed, when requested,
        /// before price data is updated and prices are calculated. Equations run last on the
        /// resulting values.
        /// </summary>
        public async Task<FormulaEquationResultWrapper> CalculateAnalysisAndPrices(Formula mainFormula, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation, bool refreshActiveProduct)
        {
            await this.CalculateAnalysis(mainFormula, mainFormula.FormulaRelatedData.FormulaCache);

            var recipeCalculatePricesHelper = new FormulaCalculatePricesHelper(_businessServices);
            if (refreshActiveProduct)
                await this.RefreshActiveProduct(mainFormula);

            await recipeCalculatePricesHelper.UpdatePriceData(mainFormula, true);
            await recipeCalculatePricesHelper.CalculatePrices(mainFormula, true, false);

            int delay = GetDelay(mainFormula);
            if (delay != 0)
                await Task.Delay(delay);
            
            return await this.RunEquations(mainFormula, automaticRunEvaluationEquation, automaticRunFinancialEquation);
        }

        /// <summary>
        /// Uses the first parameter with code FormulaDelayEqms. Its VisualValue counts only when it
        /// is a boxed double; any other type, or no such parameter, gives 0. The cast truncates, so
        /// 12.9 becomes a 12 ms delay.
        /// </summary>
        private int GetDelay(Formula mainFormula)
        {
            double? delayMs = null;
            var parameterValue = mainFormula.ParameterValues.FirstOrDefault(x => x.ParameterCode == "FormulaDelayEqms");
            if (parameterValue != null)
                delayMs = parameterValue.VisualValue as double?;
            return (int)(delayMs ?? 0d);
        } 

        /// <summary>
        /// Wraps the single formula in a list so both overloads share one renumbering path.
        /// </summary>
        public void SetMaterialConstraintsSequence(Formula formula, bool useSequence = true)
        {
            SetMaterialConstraintsSequence(new List<Formula>() { formula }, useSequence);
        }

        /// <summary>
        /// Renumbers each formula's material constraints from 1 upward. With useSequence the
        /// current Sequence order is kept. For example, values 5, 2 and 9 become 2→1, 5→2 and 9→3.
        /// Ties keep collection order because OrderBy is stable.
        /// </summary>
        public void SetMaterialConstraintsSequence(IEnumerable<Formula> formulas, bool useSequence = true)
        {
            foreach (var formula in formulas)
            {
                IEnumerable<MaterialConstraint> materialConstraints;
                if (!useSequence)
                {
                    // The left join keeps constraints that have no composition entry with the same
                    // DomainKey. Their sort key is null, and null sorts lowest, so in descending
                    // order they come after every constraint that has an amount.
                    materialConstraints = from materialConstraint in formula.MaterialConstraints
                                          join compositionValue in formula.Composition
                                          on materialConstraint.DomainKey equals compositionValue.DomainKey
                                          into leftjoined
                                          from compositionValue in leftjoined.DefaultIfEmpty()
                                          orderby compositionValue?.AmountAbsolute descending
                                          select materialConstraint;
                }
                else
                {
                    materialConstraints = formula.MaterialConstraints.OrderBy(x => x.Sequence);
                }

                int newSequence = 0;
                // The query runs here. OrderBy buffers and sorts the whole source before it yields
                // anything, so writing Sequence inside the loop cannot change the order being
                // walked.
                foreach (var materialConstraint in materialConstraints)
                {
                    materialConstraint.Sequence = ++newSequence;
                }
            }
        }

        /// <summary>
        /// Shares one calculator across all formulas and awaits them one after another.
        /// </summary>
        private async Task CalculateVisualValues(List<Formula> formulas)
        {
            var compositionCalculator = new CompositionAnalysisCalculator(_businessServices);
            foreach (var formula in formulas)
            {
                await compositionCalculator.CalculateVisualValues(formula);
            }
        }

        /// <summary>
        /// A new formula with neither a formula cache nor an ingredients cache is skipped without
        /// calculation. Any other formula lacking both throws. The list overload is then called
        /// with initializing false and recursive true, whatever the caller's context.
        /// </summary>
        public async Task CalculateAnalysis(Formula formula, FormulaCache formulaCache, CalculateAnalysisMode calculateAnalysisMode = CalculateAnalysisMode.Needed, bool calculatePricePerReferenceNutrient = true, bool isNew = false, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates = null)
        {
            if (isNew && formulaCache == null && formula.IngredientsCache == null)
            {
                return ;
            }
            else if (formulaCache == null && formula.IngredientsCache == null)
            {
                throw new Exception("formulaCache == null!!");
            }
            await CalculateAnalysis(new List<Formula> { formula }, formulaCache, calculateAnalysisMode, calculatePricePerReferenceNutrient, false, true , doubleTypesDelegates);
        }

        public async Task CalculateAnalysis(List<Formula> mainFormulas, FormulaCache formulaCache, CalculateAnalysisMode calculateAnalysisMode = CalculateAnalysisMode.Needed, bool calculatePricePerReferenceNutrient = true, bool initializing = false, bool recursive = false, Dictionary<Tuple<Type,string>, Func<double[], double>> doubleTypesDelegates = null)
        {
            // Calculator data is built asynchronously once per call and shared by every formula in
            // the list.
            var analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_businessServices);
            CalculateAnalysis( mainFormulas, formulaCache,analysisCalculatorData, calculateAnalysisMode, calculatePricePerReferenceNutrient, initializing, recursive, doubleTypesDelegates);

        }

        public  void CalculateAnalysis(List<Formula> mainFormulas, FormulaCache formulaCache, AnalysisCalculatorData analysisCalculatorData, CalculateAnalysisMode calculateAnalysisMode = CalculateAnalysisMode.Needed, bool calculatePricePerReferenceNutrient = true, bool initializing = false, bool recursive = false, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates = null)
        {
            // One CompositionAnalysisCalculator is created per call and reused for each formula.
            // The formulas are processed in list order.
            var compositionCalculator = new CompositionAnalysisCalculator(_businessServices);
            foreach (var mainFormula in mainFormulas)
            {
                this.CalculateAnalysis(mainFormula, formulaCache, compositionCalculator, analysisCalculatorData, calculateAnalysisMode, calculatePricePerReferenceNutrient, initializing, recursive, doubleTypesDelegates);
            }
        }
    }
}
