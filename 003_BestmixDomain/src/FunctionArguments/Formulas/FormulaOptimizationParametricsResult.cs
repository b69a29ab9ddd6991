/*
 * Holds the output of a parametric optimization: the count of feasible solutions, the step values,
 * the composition and analysis row collections, and a per-step material amount list whose entries
 * may be null.
 */
using System;
using Norrorel.Framework.Core;
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Parametrics.Formulas;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaOptimizationParametricsResult : CustomFunctionArgument
    {
        public FormulaOptimizationParametricsResult(int feasibleSolutions, List<double> stepValues, FormulaParametricsOptimizationCompositionRowCollection compositionRowCollection, FormulaParametricsOptimizationAnalysisRowCollection analysisRowCollection, List<double?> stepMaterialAmount)
        {
            FeasibleSolutions = feasibleSolutions;
            // Every reference argument is checked and throws ArgumentNullException if null.
            // feasibleSolutions is taken as given, and nothing ties the counts of StepValues and
            // StepMaterialAmount together.
            StepValues = stepValues?? throw new ArgumentNullException(nameof(stepValues));
            CompositionRowCollection = compositionRowCollection?? throw new ArgumentNullException(nameof(compositionRowCollection));
            AnalysisRowCollection = analysisRowCollection?? throw new ArgumentNullException(nameof(analysisRowCollection));
            StepMaterialAmount = stepMaterialAmount ?? throw new ArgumentNullException(nameof(stepMaterialAmount));
        }
        public List<double> StepValues { get; }

        public int FeasibleSolutions { get; }
        
        public FormulaParametricsOptimizationCompositionRowCollection CompositionRowCollection { get; }
        
        public FormulaParametricsOptimizationAnalysisRowCollection AnalysisRowCollection { get; }

        public List<double?> StepMaterialAmount { get; }
    }
}
