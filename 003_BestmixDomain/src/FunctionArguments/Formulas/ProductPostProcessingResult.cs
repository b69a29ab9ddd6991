/*
 * Returns what product post-processing produced: the products, the ids of saved products paired
 * with their domain keys, and an entity creation log.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class ProductPostProcessingResult : CustomFunctionArgument
    {
        public ProductPostProcessingResult(
            OverwritableCollection<Product> products,
            List<ProductIdWithDomainKey> savedProductIdsWithDomainKey, EntityCreationLog entityCreationLog)
        {
            SavedProductIdsWithDomainKey = savedProductIdsWithDomainKey;
            Products = products;
            EntityCreationLog = entityCreationLog;
        }

        /// <summary>
        /// Products and SavedProductIdsWithDomainKey can't be reassigned after construction, but
        /// EntityCreationLog can; the collections held here are the objects passed in, not copies.
        /// </summary>
        public OverwritableCollection<Product> Products { get; }
        public List<ProductIdWithDomainKey> SavedProductIdsWithDomainKey { get; }
        public EntityCreationLog EntityCreationLog { get; set; }
    }
}
