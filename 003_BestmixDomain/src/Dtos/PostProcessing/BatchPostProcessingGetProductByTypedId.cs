/*
 * Resolves products by typed id from two dictionaries, one of products that already existed and
 * one of products newly created, and can merge them into one typed-id dictionary. Lookups check
 * existing products first, so an id present in both maps resolves to the existing product.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.PostProcessing
{
    public class BatchPostProcessingGetProductByTypedId : ICanGetFormulaByTypedId
    {
        private readonly Dictionary<int, Product> _existingProductById;
        private readonly Dictionary<int, Product> _newlyCreatedProductById;

        public BatchPostProcessingGetProductByTypedId(Dictionary<int, Product> existingProductById, Dictionary<int, Product> newlyCreatedProductById)
        {
            _existingProductById = existingProductById;
            _newlyCreatedProductById = newlyCreatedProductById;
        }

        public RecipeBase GetFormula(NorrorelTypedId typedId)
        {
            // Only product typed ids are served; any other kind throws instead of returning null.
            if (!typedId.IsProduct())
            {
                throw new System.InvalidOperationException("BatchPostProcessingGetProductByTypedId can only fetch products");
            }

            if (!_existingProductById.TryGetValue(typedId.Id, out var product) && !_newlyCreatedProductById.TryGetValue(typedId.Id, out product))
            {
                throw new KeyNotFoundException($"Product with id {typedId.Id}");
            }

            return product;
        }

        /// <inheritdoc cref="ICanGetFormulaByTypedId" />
        public IDictionary<NorrorelTypedId, RecipeBase> CreateIncludedProductsByTypedId()
        {
            // Existing products come first in the concatenation and DistinctBy keeps the first per
            // Id, so an existing product wins over a new one with the same Id.
            var products = _existingProductById.Values.Concat(_newlyCreatedProductById.Values)
                .DistinctBy(x => x.Id);

            return products
                .Cast<RecipeBase>()
                .ToDictionary(x => x.GetTypedId());
        }
    }
}
