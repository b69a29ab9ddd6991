/*
 * Carries the main recipe id and an optional product master id for looking up an active product.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaGetActiveProductArg : CustomFunctionArgument
    {
        /// <summary>
        /// Marked as the JSON constructor, so deserialization uses this empty constructor and fills
        /// the properties through their setters.
        /// </summary>
        [JsonConstructor]
        public FormulaGetActiveProductArg()
        {
        }

        public FormulaGetActiveProductArg(int mainRecipeId, int? activeProductProductMasterId)
        {
            MainRecipeId = mainRecipeId;
            ActiveProductProductMasterId = activeProductProductMasterId;
        }
        public int MainRecipeId { get; set; }
        public int? ActiveProductProductMasterId { get; set; }
    }
}
