/*
 * Selects the recipes and materials for which material cost constraint rows are calculated.
 * Recipes are plain int ids, while materials are NorrorelTypedId values.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing.FormulaCostConstraints
{
    public class CalculateBatchProcessingRecipeMaterialCostConstraintRowsArg : CustomFunctionArgument
    {
        /// <summary>
        /// Leaves both lists null until they are assigned.
        /// </summary>
        public CalculateBatchProcessingRecipeMaterialCostConstraintRowsArg() { }
        public CalculateBatchProcessingRecipeMaterialCostConstraintRowsArg(List<int> selectedRecipeIds, List<NorrorelTypedId> selectedMaterialTypedIds)
        {
            SelectedRecipeIds = selectedRecipeIds;
            SelectedMaterialTypedIds = selectedMaterialTypedIds;
        }
        public List<int> SelectedRecipeIds { get; set; }
        public List<NorrorelTypedId> SelectedMaterialTypedIds { get; set; }
    }
}
