/*
 * Extension checks that compare one FormulaOpenedFrom value against a set of values, given either
 * as arguments or fixed to the two sub-recipe cases.
 */
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Enums
{
    internal static class FormulaOpenedFromExtensions
    {
        public static bool IsAnyOf(this FormulaOpenedFrom openedFrom, params FormulaOpenedFrom[] matchingEnums) =>
            matchingEnums.Any(ve => ve == openedFrom);

        /// <summary>
        /// With no arguments this returns true, while IsAnyOf returns false.
        /// </summary>
        public static bool IsNoneOf(this FormulaOpenedFrom openedFrom, params FormulaOpenedFrom[] violatingEnums) =>
            violatingEnums.All(ve => ve != openedFrom);

        public static bool IsCreateOrMergeSubRecipe(this FormulaOpenedFrom openedFrom) =>
            openedFrom == FormulaOpenedFrom.CreateSubRecipe || openedFrom == FormulaOpenedFrom.MergeSubRecipe;
    }
}
