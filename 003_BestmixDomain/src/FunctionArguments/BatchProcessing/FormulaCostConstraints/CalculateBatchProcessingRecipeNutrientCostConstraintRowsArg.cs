/*
 * Selects the recipes and nutrients for which nutrient cost constraint rows are calculated. Each
 * nutrient is paired with a constraint type, and nothing here stops the same nutrient id from
 * appearing twice with different types.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing.FormulaCostConstraints
{
    public class CalculateBatchProcessingRecipeNutrientCostConstraintRowsArg : CustomFunctionArgument
    {
        /// <summary>
        /// Pairs one nutrient id with a constraint type that is given by name as a string, not as
        /// an enum value.
        /// </summary>
        public class SelectedNutrientWithConstraintType
        {
            /// <summary>
            /// Leaves ConstraintTypeName null and NutrientId zero until they are assigned.
            /// </summary>
            public SelectedNutrientWithConstraintType() { }

            public SelectedNutrientWithConstraintType(int nutrientId, string constraintTypeName)
            {
                NutrientId = nutrientId;
                ConstraintTypeName = constraintTypeName;
            }

            public int NutrientId { get; set; }
            public string ConstraintTypeName { get; set; }
        }

        /// <summary>
        /// Leaves SelectedRecipeIds and SelectedNutrientValues null until they are assigned.
        /// </summary>
        public CalculateBatchProcessingRecipeNutrientCostConstraintRowsArg() { }
        public CalculateBatchProcessingRecipeNutrientCostConstraintRowsArg(List<int> selectedRecipeIds, List<SelectedNutrientWithConstraintType> selectedNutrientValues)
        {
            SelectedRecipeIds = selectedRecipeIds;
            SelectedNutrientValues = selectedNutrientValues;
        }
        
        public List<int> SelectedRecipeIds { get; set; }
        public List<SelectedNutrientWithConstraintType> SelectedNutrientValues { get; set; }
    }
}
