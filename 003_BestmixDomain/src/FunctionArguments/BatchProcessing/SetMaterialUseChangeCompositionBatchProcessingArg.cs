/*
 * Tells a batch composition change whether one material, by typed id, is used in one recipe. Use
 * is fixed at construction, while both ids stay settable.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetMaterialUseChangeCompositionBatchProcessingArg : CustomFunctionArgument
    {
        public SetMaterialUseChangeCompositionBatchProcessingArg(NorrorelTypedId materialTypedId, int recipeId, bool use)
        {
            MaterialTypedId = materialTypedId;
            RecipeId = recipeId;
            Use = use;
        }

        public NorrorelTypedId MaterialTypedId { get; set; }
        public int RecipeId { get; set; }
        public bool Use { get; private set; }
    }
}
