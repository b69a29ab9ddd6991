/*
 * Script function names as string constants. Each value equals its own constant name through
 * nameof, so renaming a constant also changes the text.
 */
namespace Jaldatia.EquationKeywordParser.Constants
{
    public class JaldatiaScriptFunctions
    {
        public const string CalculateRecipePrice = nameof(CalculateRecipePrice);
        public const string CalculateRecipePriceComplete = nameof(CalculateRecipePriceComplete);
        public const string CalculateProductPrice = nameof(CalculateProductPrice);
        public const string CalculateProductPriceComplete = nameof(CalculateProductPriceComplete);
    }
}
