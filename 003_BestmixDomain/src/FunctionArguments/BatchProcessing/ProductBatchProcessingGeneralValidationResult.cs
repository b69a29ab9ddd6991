/*
 * Lists the product ids found by a general validation before product batch processing, split into
 * those with multilevel and those with no pricelist.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ProductBatchProcessingGeneralValidationResult : CustomFunctionArgument
    {
        public ProductBatchProcessingGeneralValidationResult()
        {
            this.ProductIdsWithMultilevel = new List<int>();
            this.ProductIdsWithNoPricelist = new List<int>();
        }

        /// <summary>
        /// Newtonsoft uses this constructor when deserializing, since the getter-only properties
        /// cannot be set any other way. A null or missing list throws ArgumentNullException.
        /// </summary>
        [JsonConstructor]
        public ProductBatchProcessingGeneralValidationResult(List<int> productIdsWithMultilevel,
            List<int> productIdsWithNoPricelist)
        {
            this.ProductIdsWithMultilevel =
                productIdsWithMultilevel ?? throw new ArgumentNullException(nameof(productIdsWithMultilevel));
            this.ProductIdsWithNoPricelist =
                productIdsWithNoPricelist ?? throw new ArgumentNullException(nameof(productIdsWithNoPricelist));
        }

        public List<int> ProductIdsWithMultilevel { get; }
        public List<int> ProductIdsWithNoPricelist { get; }
    }
}
