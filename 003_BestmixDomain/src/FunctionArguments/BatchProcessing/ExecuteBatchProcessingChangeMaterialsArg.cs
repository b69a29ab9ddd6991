/*
 * Carries the input for a batch change of materials per recipe: the composition rows, a reason
 * text, an action name and a ReplaceDeclaration flag. There are three constructors: an empty one
 * for filling through setters, one that sets all four values, and one that sets three values.
 */
using Bestmix.Domain.Dtos.BatchProcessing;
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ExecuteBatchProcessingChangeMaterialsArg : CustomFunctionArgument
    {
        public ExecuteBatchProcessingChangeMaterialsArg() { }
        public ExecuteBatchProcessingChangeMaterialsArg(IReadOnlyCollection<BatchProcessingChangeCompositionPerRecipeRow> rows, string reasonForChange, string actionName, bool replaceDeclaration)
        {
            Rows = rows;
            ReasonForChange = reasonForChange;
            ActionName = actionName;
            ReplaceDeclaration = replaceDeclaration;
        }

        /// <summary>
        /// With this overload ReplaceDeclaration keeps its default of false.
        /// </summary>
        public ExecuteBatchProcessingChangeMaterialsArg(IReadOnlyCollection<BatchProcessingChangeCompositionPerRecipeRow> rows, string reasonForChange, string actionName)
        {
            Rows = rows;
            ReasonForChange = reasonForChange;
            ActionName = actionName;
        }

        public IReadOnlyCollection<BatchProcessingChangeCompositionPerRecipeRow> Rows { get; set; }
        public string ReasonForChange { get; set; }
        public string ActionName { get; set; }
        public bool ReplaceDeclaration { get; set; }
    }
}
