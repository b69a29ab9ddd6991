/*
 * Identifies a recipe to open by Id, which is fixed at construction; UseProductFromReferenceRecipe
 * can still be changed afterwards.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class OpenRecipeArg : CustomFunctionArgument
    {
        public OpenRecipeArg(int id, bool useProductFromReferenceRecipe)
        {
            Id = id;
            UseProductFromReferenceRecipe = useProductFromReferenceRecipe;
        }

        public int Id { get; }
        public bool UseProductFromReferenceRecipe { get; set; }
    }
}
