/*
 * Names one material, by typed id, in one recipe, together with the constraint type to set on it
 * during a batch composition change. The type name is fixed at construction, while both ids stay
 * settable.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetMaterialConstraintTypeChangeCompositionBatchProcessingArg : CustomFunctionArgument
    {
        public SetMaterialConstraintTypeChangeCompositionBatchProcessingArg(NorrorelTypedId materialTypedId, int recipeId, string constraintTypeName)
        {
            MaterialTypedId = materialTypedId;
            RecipeId = recipeId;
            ConstraintTypeName = constraintTypeName;
        }

        public NorrorelTypedId MaterialTypedId { get; set; }
        public int RecipeId { get; set; }
        public string ConstraintTypeName { get; private set; }
    }
}
