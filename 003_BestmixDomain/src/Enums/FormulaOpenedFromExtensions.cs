/*
 * Answers two lock questions for a MultiblendLockMode. RecipeAndDimension locks both recipes and
 * their dimensions, while DimensionOnly locks only the dimensions.
 */
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Enums
{
    public static class FormulaOpenedFromExtensions
    {
        public static bool ShouldLockRecipes(this MultiblendLockMode lockMode)
        {
            return lockMode == MultiblendLockMode.RecipeAndDimension;
        }

        public static bool ShouldLockRecipeDimensions(this MultiblendLockMode lockMode)
        {
            return lockMode == MultiblendLockMode.RecipeAndDimension || lockMode == MultiblendLockMode.DimensionOnly;
        }
    }
}
