/*
 * Carries the inputs for calculating visual prices of ingredients being added to a formula: the
 * ingredient ids, an optional ingredient pricelist, a site and a customer.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Configurations
{
    public class FormulaCalculateIngredientVisualPricesArg : CustomFunctionArgument
    {
        public FormulaCalculateIngredientVisualPricesArg(List<int> ingredientIdsToAdd, int? ingredientPricelistId, int siteId, int customerId)
        {
            IngredientIdsToAdd = ingredientIdsToAdd;
            IngredientPricelistId = ingredientPricelistId;
            SiteId = siteId;
            CustomerId = customerId;
        }

        public List<int> IngredientIdsToAdd { get; }
        /// <summary>
        /// Nullable, so the caller can leave the pricelist unset. All four properties are get-only
        /// and are fixed when the object is built.
        /// </summary>
        public int? IngredientPricelistId { get; }
        public int SiteId { get; }
        public int CustomerId { get; }
    }
}
