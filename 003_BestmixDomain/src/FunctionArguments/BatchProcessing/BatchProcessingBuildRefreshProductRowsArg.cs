/*
 * Carries the inputs for rebuilding product rows in batch processing: the product master ids to
 * refresh, the active list product for each master id, and whether a pricelist is selected.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class BatchProcessingBuildRefreshProductRowsArg : CustomFunctionArgument
    {
        public BatchProcessingBuildRefreshProductRowsArg(List<int> productMasterIds, Dictionary<int, ListProduct> activeProductByProductMasterId, bool hasPricelistSelected)
        {
            // The list and dictionary are stored by reference, so changes the caller makes to them
            // later show through these properties.
            ProductMasterIds = productMasterIds;
            ActiveProductByProductMasterId = activeProductByProductMasterId;
            HasPricelistSelected = hasPricelistSelected;
        }

        public List<int> ProductMasterIds { get; set; }
        /// <summary>
        /// Keyed by product master id, so each id in ProductMasterIds can be matched to its active
        /// ListProduct here.
        /// </summary>
        public Dictionary<int, ListProduct> ActiveProductByProductMasterId { get; set; }
        public bool HasPricelistSelected { get; set; }
    }
}
