/*
 * Carries nutrient cost constraint edits for several recipes in one call, grouped per recipe. Each
 * RecipeNutrientCostConstraintChanges pairs one recipe id with its list of constraints.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing.FormulaCostConstraints
{
    public class BatchProcessingRecipeNutrientCostConstraintsSaveChangesArg : CustomFunctionArgument
    {
        public List<RecipeNutrientCostConstraintChanges> RecipeNutrientCostConstraints { get; set; } = new List<RecipeNutrientCostConstraintChanges>();

        public class RecipeNutrientCostConstraintChanges
        {
            /// <summary>
            /// Leaves NutrientCostConstraints null until it is assigned.
            /// </summary>
            public RecipeNutrientCostConstraintChanges() { }
            /// <summary>
            /// Chains to the parameterless constructor, then stores the given list reference
            /// itself.
            /// </summary>
            public RecipeNutrientCostConstraintChanges(int recipeId, List<NutrientCostConstraint> nutrientCostConstraints) : this()
            {
                RecipeId = recipeId;
                NutrientCostConstraints = nutrientCostConstraints;
            }

            public int RecipeId { get; set; }
            public List<NutrientCostConstraint> NutrientCostConstraints { get; set; }
        }
    }
}
