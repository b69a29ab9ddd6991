/*
 * Output of ration detail initialization: the rows plus the domain keys of rations that already
 * exist. Both lists start empty, so readers need no null check.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class InitializeBatchProcessingRationDetailResult : CustomFunctionArgument
    {
        public List<BatchProcessingRationDetailRow> Rows { get; set; } = new List<BatchProcessingRationDetailRow>();
        public List<string> ExistingRationDomainKeys { get; set; } = new List<string>();
    }
}
