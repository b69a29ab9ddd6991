/*
 * Bundles the changes made in batch ingredient detail editing with the rows they apply to. Rows
 * starts as an empty list, while Changes stays null until it is assigned.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing.IngredientDetail;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing.IngredientDetail
{
    public class BatchProcessingIngredientDetailSaveChangesArg : CustomFunctionArgument
    {
        public BatchProcessingIngredientDetailChanges Changes { get; set; }
        public List<BatchProcessingIngredientDetailRow> Rows { get; set; } = new List<BatchProcessingIngredientDetailRow>();
    }
}
