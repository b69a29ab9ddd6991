/*
 * Computes a recipe price for a chosen ingredient pricelist by working on a clone of the assigned
 * Formula. The pricelist id is set on the clone, price data is loaded through the helper, and
 * prices are calculated. The clone's total price on product is returned. The caller must set
 * Formula first. The override currency and price weight unit given to the constructor are passed
 * into the one helper the executor keeps.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Equations;

namespace Bestmix.Business.Equations
{
    public class EquationCalculateRecipePriceExecutor : NorrorelScriptFunctionExecutor, IEquationCalculateRecipePriceExecutor
    {
        /// <summary>
        /// Built once in the constructor with the same services and overrides, then reused by every
        /// CalculateRecipePrice call.
        /// </summary>
        private readonly FormulaCalculatePricesHelper _formulaCalculatePricesHelper;
        private readonly int? _overrideCurrencyId;
        private readonly int? _overridePriceWeightUnitId;
        private readonly IBestmixSharedBusinessServices _services;

        public Formula Formula { get; set; }

        public EquationCalculateRecipePriceExecutor(IBestmixSharedBusinessServices services, int? overrideCurrencyId, int? overridePriceWeightUnitId)
        {
            _services = services;
            _overrideCurrencyId = overrideCurrencyId;
            _overridePriceWeightUnitId = overridePriceWeightUnitId;
            _formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(_services, _overrideCurrencyId, _overridePriceWeightUnitId);
        }

        /// <summary>
        /// RunSync blocks the caller until both awaits finish. UpdatePriceData completes before
        /// CalculatePrices starts. The result may be null.
        /// </summary>
        public double? CalculateRecipePrice(int ingredientPricelistId)
        {
            // The pricelist id and the calculated prices are set on the object returned by
            // Clone(), not on the Formula property itself.
            Formula formula = Formula.Clone();
            formula.FormulaIngredientPricelistId = ingredientPricelistId;

            AsyncHelpers.RunSync(async () =>
            {
                await _formulaCalculatePricesHelper.UpdatePriceData(new List<Formula> { formula }, true, false, null);
                await _formulaCalculatePricesHelper.CalculatePrices(formula, false, false, false, false, false, false);
            });

            return formula.VisualTotalPriceOnProduct;
        }
    }
}
