/*
 * Converts the selected product's visual prices back to base-unit prices and copies them onto
 * matching sub-products of the other products in the same list. The list arrives as an in-memory
 * PassThroughObject. For that reason the function first checks that it runs in a client context
 * and that the collection is present.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    /// <summary>
    /// Updates the TotalPrice of all products with the same databaseId, because they're actually the same product.
    /// </summary>
    [ExecutesSharedFunction("ProductUpdatePrices")]
    public class ProductUpdatePrices : BestmixSharedFunctionExecutor<Product>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var selectedProduct = Entity;

            Ensure.That(BusinessServices.Context is INorrorelClientContext,  "ProductUpdatePrices needs to remain client side and PassThroughObject is NOT serialized over the wire");
            var allProducts = args.PassThroughObject as OverwritableCollection<Product>;
            Ensure.NotNull(allProducts, "SharedFunction ProductUpdatePrices requires OverwritableCollection");
            
            // Retrieve the price unit conversion to interpret the prices in the base unit
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
            // The factor is how many base units one price-weight unit equals, and dividing the
            // visual price by it gives the price per base unit. For example, if one price-weight
            // unit converts to 1000 base units, a visual total price of 500 becomes 0.5.
            double? priceWeightConversion = unitConverter.ConvertValueFromUnitToBase(1, BusinessServices.WorkingDataSet.PriceWeightUnitId);
            selectedProduct.TotalPrice = selectedProduct.VisualTotalPrice / priceWeightConversion;
            selectedProduct.TotalPriceOnProduct = selectedProduct.VisualTotalPriceOnProduct / priceWeightConversion;

            // With a single product there is nothing to copy to, so only the selected product is
            // updated.
            if (allProducts.Count > 1)
            {
                var selectedDatabaseId = selectedProduct.DatabaseId;

                // We update the included Products that are the same as the selectedProduct
                foreach (var product in allProducts.Where(x => x != selectedProduct))
                {
                    // Only included sub-products are changed, matched by DatabaseId. Other
                    // top-level products keep their own prices, and the selected product itself is
                    // skipped by reference.
                    foreach (var subProduct in product.IncludedSubProducts.Where(x => x.DatabaseId == selectedProduct.DatabaseId))
                    {
                        subProduct.TotalPrice = selectedProduct.TotalPrice;
                        subProduct.TotalPriceOnProduct = selectedProduct.TotalPriceOnProduct;
                    }
                }
            }

            return FunctionResponse.Ok();
        }
    }
}
