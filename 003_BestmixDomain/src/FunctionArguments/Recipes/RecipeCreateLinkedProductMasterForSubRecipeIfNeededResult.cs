/*
 * Result holding a timestamp string and a nullable active product product master id; the
 * parameterless constructor leaves both null.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Recipes
{
    public class RecipeCreateLinkedProductMasterForSubRecipeIfNeededResult : CustomFunctionArgument
    {
        public RecipeCreateLinkedProductMasterForSubRecipeIfNeededResult()
        {
        }

        public RecipeCreateLinkedProductMasterForSubRecipeIfNeededResult(
            string timestamp,
            int? activeProductProductMasterId)
        {
            Timestamp = timestamp;
            ActiveProductProductMasterId = activeProductProductMasterId;
        }

        /// <summary>
        /// The timestamp is kept as a string, so it is passed on as given, without parsing.
        /// </summary>
        public string Timestamp { get; set; }

        public int? ActiveProductProductMasterId { get; set; }
    }
}
