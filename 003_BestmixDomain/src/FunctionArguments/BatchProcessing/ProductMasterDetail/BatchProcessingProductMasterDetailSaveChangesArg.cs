/*
 * Bundles the changes made in batch product master detail editing with their rows. Rows starts
 * empty through target-typed new(), while Changes stays null until it is assigned.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing.ProductMasterDetail;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing.ProductMasterDetail
{
    public class BatchProcessingProductMasterDetailSaveChangesArg : CustomFunctionArgument
    {
        public BatchProcessingProductMasterDetailChanges Changes { get; set; }
        public List<BatchProcessingProductMasterDetailRow> Rows { get; set; } = new();
    }
}
