/*
 * Carries one recipe's prices for a price list, with optional dimension and forecast list ids.
 * Both price getters return null unless the current permission set shows prices. The setters
 * always store the value, so a hidden price is still held.
 */
using Norrorel.Framework.Security;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportRecipePricesRow
    {
        public int PricelistId { get; set; }
        public int RecipeId { get; set; }
        public int? DimensionId { get; set; }
        public int? ForecastListId { get; set; }

        /// <summary>
        /// Returned regardless of the price permission.
        /// </summary>
        public double? ForecastListVisualValue { get; set; }

        public double? RecipePrice
        {
            // ShowPrices is checked on every read, not when the value is set.
            get { return PermissionSet.Current.ShowPrices ? _recipePrice : null; }
            set => _recipePrice = value;
        }

        public double? ActiveProductPrice
        {
            get { return PermissionSet.Current.ShowPrices ? _activeProductPrice : null; }
            set => _activeProductPrice = value;
        }

        private double? _recipePrice;
        private double? _activeProductPrice;
    }
}
