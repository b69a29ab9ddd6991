/*
 * Carries the batch label selection rows used to assign labels to recipes. The property is typed
 * as IReadOnlyCollection, so receivers can't add or remove rows through it, though the reference
 * itself can be replaced.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeAssignLabelsArg : CustomFunctionArgument
    {
        public RecipeAssignLabelsArg(IReadOnlyCollection<BatchProcessingAssignLabelSelectionRow> batchProcessingAssignLabelSelectionRows)
        {
            BatchProcessingAssignLabelSelectionRows = batchProcessingAssignLabelSelectionRows;
        }

        public IReadOnlyCollection<BatchProcessingAssignLabelSelectionRow> BatchProcessingAssignLabelSelectionRows { get; set; }
    }
}
