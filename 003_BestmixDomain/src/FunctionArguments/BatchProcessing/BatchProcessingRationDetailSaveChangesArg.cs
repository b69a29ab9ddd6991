/*
 * Pairs a set of formula detail changes with the ration rows they apply to. Rows starts as an
 * empty list.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class BatchProcessingRationDetailSaveChangesArg : CustomFunctionArgument
{
   public BatchProcessingFormulaDetailChanges Changes { get; set; }
   public List<BatchProcessingRationDetailRow> Rows { get; set; } = [];
}
