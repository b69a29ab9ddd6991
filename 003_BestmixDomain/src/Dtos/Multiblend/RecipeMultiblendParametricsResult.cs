/*
 * Collects the outcome of a parametric multiblend run: an optional global result, the step results
 * in the order they were added, and whether the run stopped at the step limit.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendParametricsResult
    {
        public RecipeMultiblendParametricsResult()
        {
            GlobalResult = null;
            RecipeMultiblendParametricsStepResults = new List<RecipeMultiblendParametricsStepResult>();
            StoppedAtMaxStepCount = false;
        }

        public TokenWithParameters GlobalResult { get; set; }

        /// <summary>
        /// Has no setter, so callers add to this one list instead of replacing it.
        /// </summary>
        public List<RecipeMultiblendParametricsStepResult> RecipeMultiblendParametricsStepResults { get; }

        public bool StoppedAtMaxStepCount { get; set; }
    }
}
