/*
 * Pairs a parameter id with a recipe id and an overwritten flag, mirroring the product parameter
 * record. The flag defaults to false and only the constructor sets it.
 */
namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class RecipeParameterWithFrameworkValueOverwritten
    {
        public RecipeParameterWithFrameworkValueOverwritten(int parameterId, int recipeId, bool isFrameworkValueOverwritten = false)
        {
            ParameterId = parameterId;
            RecipeId = recipeId;
            IsFrameworkValueOverwritten = isFrameworkValueOverwritten;
        }

        public int ParameterId { get; set; }
        public int RecipeId { get; set; }
        public bool IsFrameworkValueOverwritten { get; private set; }
    }
}
