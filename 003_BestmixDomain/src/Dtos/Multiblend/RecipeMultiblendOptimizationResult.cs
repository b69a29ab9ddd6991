/*
 * Carries the outcome of a multiblend optimization: a global result token, nullable objective
 * values and price, error and warning rows, the optimized formulas, and flags for blend or bin
 * optimization.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public sealed class RecipeMultiblendOptimizationResult
    {
        public TokenWithParameters GlobalResult { get; set; }

        public double? SingleblendObjectiveValue { get; set; }

        public double? MultiblendObjectiveValue { get; set; }

        public double? MultiblendPrice { get; set; }

        public FormulaMessageRowCollection FormulaErrors { get; set; } = new();

        public FormulaMessageRowCollection  FormulaWarnings { get; set; } = new();

        /// <summary>
        /// Newtonsoft.Json skips this list, so serialized results carry no formula data. The list
        /// still starts empty for in-process use.
        /// </summary>
        [JsonIgnore]
        public List<FormulaData> OptimizedFormulas { get; set; } = new();

        public bool IsBlendOptimization { get; set; }

        public bool IsBinOptimization { get; set; }
    }
}
