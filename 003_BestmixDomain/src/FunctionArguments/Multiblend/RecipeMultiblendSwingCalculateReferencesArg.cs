/*
 * Gathers the inputs for a swing reference calculation as settable properties: a recipe id,
 * nutrient ids, and an optional product master, swing basis name and period bounds.
 */
using Norrorel.Framework.Core;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendSwingCalculateReferencesArg : CustomFunctionArgument
    {
        public int RecipeId { get; set;}
        public List<int> NutrientIds { get; set;}
        public int? ActiveProductProductMasterId { get; set; }
        public string? SwingBasedOnTypeName { get; set; }
        public DateTime? PeriodStart { get; set; }
        public DateTime? PeriodEnd { get; set; }
    }
}
