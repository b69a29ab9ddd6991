/*
 * Assigns a customer to a formula and brings the customer-dependent data into line. The customer
 * key is set through SetForeignKey, and then the animal group and location codes are cleared. Each
 * price list is kept only if it is shared or belongs to the new customer, and the concentrate
 * recipe is dropped when its customer differs.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaSetCustomer")]
    public class FormulaSetCustomer : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var customerId = args.Int;
            // Needed to call attached FormulaEvents
            var result = await SetForeignKey(x => x.CustomerId, customerId);
            Entity.AnimalGroupCode = null;
            Entity.LocationCode = null;
            Entity.FormulaIngredientPricelistId = await ValidateIngredientPricelist(customerId, Entity.FormulaIngredientPricelistId);

            if (Entity is Ration ration)
            {
                // Rations carry a second price list for concentrates, which gets the same check.
                ration.FormulaConcentrateIngredientPricelistId = await ValidateIngredientPricelist(customerId, ration.FormulaConcentrateIngredientPricelistId);
            }

            if (customerId != Entity.ConcentrateRecipe?.CustomerId)
            {
                Entity.ConcentrateRecipeId = null;
            }

            return result;
        }

        private async Task<int?> ValidateIngredientPricelist(int? customerId, int? ingredientPricelistId)
        {
            if (ingredientPricelistId.HasValue)
            {
                // Use cache to prevent another fetch to database when used in set Pricelist Ration
                await BusinessServices.ListObjectCache.CacheListObjects<Bestmix.Domain.ListObjects.ListIngredientPricelist>(new List<int> { ingredientPricelistId.Value});
                var ingredientPricelist = BusinessServices.ListObjectCache.Get<Bestmix.Domain.ListObjects.ListIngredientPricelist>(ingredientPricelistId.Value);
                // A price list CustomerId of -1 keeps the price list for any customer; otherwise
                // the customer must match, or the id becomes null.
                if (ingredientPricelist.CustomerId != -1 && (ingredientPricelist.CustomerId != customerId))
                {
                    ingredientPricelistId = null;
                }
            }

            return ingredientPricelistId;
        }
    }
}
