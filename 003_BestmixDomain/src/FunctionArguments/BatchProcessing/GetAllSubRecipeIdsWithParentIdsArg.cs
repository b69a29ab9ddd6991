/*
 * Passes a list of recipe ids and an optional dimension id; both are null until set.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class GetAllSubRecipeIdsWithParentIdsArg : CustomFunctionArgument
    {
        public List<int> RecipesList { get; set; }
        public int? DimensionId { get; set; }
    }
}
