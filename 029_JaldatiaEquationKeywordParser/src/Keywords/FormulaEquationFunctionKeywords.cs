/*
 * Holds one shared list of four price-calculation keywords, each given as a plain name with no
 * regular-expression escapes, and each sharing the same "RecipePricelist" string, a false flag and
 * the integers 1 and 1.
 */
using System.Collections.Generic;
using Jaldatia.EquationKeywordParser.Helpers;
using Jaldatia.EquationKeywordParser.Interfaces;

namespace Jaldatia.EquationKeywordParser.Keywords
{
    public sealed class FormulaEquationFunctionKeywords
    {
        /// <summary>
        /// The list is built once, on first use of the class. The readonly modifier fixes only the
        /// field's reference, so any change to the list's contents is seen by every reader.
        /// </summary>
        public static readonly List<IEquationKeyword> CalculatePriceKeywords = new List<IEquationKeyword>
            {
                new EquationKeyword("CalculateRecipePrice", "RecipePricelist", false, 1, 1),
                new EquationKeyword("CalculateRecipePriceComplete", "RecipePricelist", false, 1, 1),
                new EquationKeyword("CalculateProductPrice", "RecipePricelist", false, 1, 1),
                new EquationKeyword("CalculateProductPriceComplete", "RecipePricelist", false, 1, 1)
            };
    }
}
