/*
 * Identifies the material, by typed id, for which consolidated per-recipe detail rows are built,
 * and says whether it is a concentrate. Both values are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRowsArg : CustomFunctionArgument
    {
        public RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRowsArg(NorrorelTypedId materialTypedId, bool isConcentrate)
        {
            MaterialTypedId = materialTypedId;
            IsConcentrate = isConcentrate;
        }

        public NorrorelTypedId MaterialTypedId { get; }
        public bool IsConcentrate { get; }
    }
}
