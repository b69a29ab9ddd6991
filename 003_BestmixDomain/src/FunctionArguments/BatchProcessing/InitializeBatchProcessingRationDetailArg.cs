/*
 * Input for initializing ration detail batch processing: the ration detail rows, starting as an
 * empty list rather than null.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class InitializeBatchProcessingRationDetailArg : CustomFunctionArgument
    {
        public List<BatchProcessingRationDetailRow> Rows { get; set; } = new List<BatchProcessingRationDetailRow>();
    }
}
