/*
 * Requests swing data for optimization: an optional swing period, recipe id lists held in a
 * dictionary keyed by dimension id, and a separate list of dimension ids.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetSwingDataForOptimizeArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetSwingDataForOptimizeArg(int? swingPeriod,
            Dictionary<int, List<int>> recipesForDimension,
            List<int> dimensionIds)
        {
            // Assigned in a different order from the parameters; each step is a plain assignment,
            // so the order has no effect.
            RecipesForDimension = recipesForDimension;
            SwingPeriod = swingPeriod;
            DimensionIds = dimensionIds;
        }
        public List<int> DimensionIds { get; }
        public int? SwingPeriod { get;  }
        public Dictionary<int, List<int>> RecipesForDimension { get; }
    }
}
