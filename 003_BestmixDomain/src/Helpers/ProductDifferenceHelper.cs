using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Helpers
{
    public static class ProductDifferenceHelper
    {
        /// <summary>
        /// Returns recipe minus product, or null when either value is missing. Example: 12.5 and 10
        /// give 2.5.
        /// </summary>
        public static double? CalculateProductDiffAbs(double? recipeValue, double? productValue)
        {
            if (recipeValue is not null && productValue is not null)
            {
                return recipeValue - productValue;
            }
            return null;
        }

        /// <summary>
        /// Returns recipe minus product as a percentage of the product, for example 12.5 and 10 give
        /// 25. Without a product value (or a product value of zero) a recipe value counts as a full
        /// shortage or surplus; without a recipe value the result is null.
        /// </summary>
        public static double? CalculateProductDiffPercent(double? recipeValue, double? productValue)
        {
            if (productValue is null || productValue == 0)
            {
                return CalculateResultForEmptyProductValue(recipeValue);
            }

            return CalculateProductDiffAbs(recipeValue, productValue) * 100 / productValue;
        }

        /// <summary>
        /// Gives -100 for a negative recipe value, 100 for a positive one, and null for zero or
        /// null.
        /// </summary>
        private static double? CalculateResultForEmptyProductValue(double? recipeValue)
        {

            // recipe has a value and product has not yet.
            // when recipe is lower it's a shortage (-100%), else it is a surplus (100%)
            if (recipeValue is not null)
            {
                var recipeValueValue = recipeValue ?? 0;
                return recipeValueValue < 0 ? -100 : recipeValueValue > 0 ? 100 : (double?)null;
            }
            return null;
        }
    }
}
