/*
 * Returns the outcome of a parametric optimization run: whether it stopped at the maximum step
 * count, the value of each step, and the consumption and consolidated consumption rows. The
 * constructor rejects null for the three references, checked in order, so if stepValues and a
 * collection are both null, the exception names stepValues. The flag needs no check.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Parametrics.Multiblend;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizationParametricsResult:CustomFunctionArgument
    {
        public RecipeMultiblendOptimizationParametricsResult(
            bool stoppedAtMaxStepCount, List<double> stepValues,
            MultiblendOptimizationParametricsConsumptionRowCollection consumptionRowCollection,
            MultiblendOptimizationParametricsConsolidatedConsumptionRowCollection consolidatedConsumptionRowCollection)
        {
            StoppedAtMaxStepCount = stoppedAtMaxStepCount;
            StepValues = stepValues ?? throw new ArgumentNullException(nameof(stepValues));
            ConsumptionRowCollection = consumptionRowCollection ?? throw new ArgumentNullException(nameof(consumptionRowCollection));
            ConsolidatedConsumptionRowCollection = consolidatedConsumptionRowCollection ?? throw new ArgumentNullException(nameof(consolidatedConsumptionRowCollection));
        }
        public bool StoppedAtMaxStepCount { get; }
        public List<double> StepValues { get; }
        public MultiblendOptimizationParametricsConsumptionRowCollection ConsumptionRowCollection { get; }
        public MultiblendOptimizationParametricsConsolidatedConsumptionRowCollection ConsolidatedConsumptionRowCollection { get; }                
    }
}
