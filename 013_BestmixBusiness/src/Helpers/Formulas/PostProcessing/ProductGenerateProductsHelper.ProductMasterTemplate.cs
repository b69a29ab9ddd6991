/*
 * Applies a product master template's equation ids and parameter selections to one product. It
 * also clears pricelist links on the helper's products whose pricelist belongs to a different
 * customer, and passes the formulas among those products to a visualization helper. The pricelist
 * check caches the needed lists first, then reads them back through the same cache.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing
{
    public partial class ProductGenerateProductsHelper
    {
        /// <summary>
        /// A template id without a value leaves the product's current id in place, so the template
        /// only overrides ids it actually sets.
        /// </summary>
        public static void SetProductMasterTemplateDataForSingleProduct(Product product,
            ProductMasterTemplate productMasterTemplate)
        {
            if (productMasterTemplate.EvaluationEquationId.HasValue)
            {
                product.EvaluationEquationId = productMasterTemplate.EvaluationEquationId;
            }
        
            if (productMasterTemplate.FinancialEquationId.HasValue)
            {
                product.FinancialEquationId = productMasterTemplate.FinancialEquationId;
            }
        
            // If the product's template does not implement the interface, the cast yields null and
            // this block is skipped, but filtered parameter ids are still set below.
            var prioritizeParameters = (product.FormulaRelatedData.FormulaRelatedTemplate as IHasParameterSelectionValues)?.ParameterSelections;
            if (prioritizeParameters != null)
            {
                // The merged selections replace the template's own before parameter values are
                // recomputed from that template.
                var parameterSelections = prioritizeParameters.PrioritizeFrom(productMasterTemplate.ParameterSelections);
                (product.FormulaRelatedData.FormulaRelatedTemplate as IHasParameterSelectionValues).ParameterSelections = parameterSelections;
                ArrangeParameterValuesByTemplateHelper.SetParameterValues(product, product.FormulaRelatedData.FormulaRelatedTemplate);
            }
        
            ArrangeParameterValuesByTemplateHelper.SetFilteredParameterIds(product, productMasterTemplate);
        }

        private async Task CheckPricelists()
        {
            var priceListIds = _products.Where(x => x.IngredientPricelistId.HasValue).Select(x => x.IngredientPricelistId.Value).Distinct().ToList();

            await _services.ListObjectCache.CacheListObjects<ListIngredientPricelist>(priceListIds);
            var priceLists = _services.ListObjectCache.Get<ListIngredientPricelist>(priceListIds);

            // The join casts pricelist Id to int? to match the nullable product key. Pricelists
            // with CustomerId -1 are left alone. For example, pricelist customer 7 with product
            // customer 9 clears both pricelist references.
            _products.Where(x => x.IngredientPricelistId.HasValue)
                .Join(priceLists, x => x.IngredientPricelistId, x => (int?)x.Id, (Product, IngredientPricelist) => new { Product, IngredientPricelist })
                .Where(x => x.IngredientPricelist.CustomerId != -1 && x.IngredientPricelist.CustomerId != x.Product.CustomerId)
                .ForEach(x =>
                {
                    x.Product.FormulaIngredientPricelistId = null;
                    x.Product.IngredientPricelistIdOverride = null;
                });
        }

        private async Task VisualizeAllData()
        {
            var helper = new FormulaVisualizeDataHelper(_services);
            // Only Formula instances from the product list are passed; non-formula products are
            // not visualized.
            await helper.VisualizeAllData(_products.OfType<Formula>().ToList(), null, null, false, true, false, false, false, false, false);
        }
    }
}
