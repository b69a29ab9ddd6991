/*
 * Carries material cost constraint edits for several recipes in one call, grouped per recipe. Each
 * RecipeMaterialCostConstraintChanges pairs one recipe id with its list of constraints.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing.FormulaCostConstraints
{
    public class BatchProcessingRecipeMaterialCostConstraintsSaveChangesArg : CustomFunctionArgument
    {
        public List<RecipeMaterialCostConstraintChanges> RecipeMaterialCostConstraints { get; set; } = new List<RecipeMaterialCostConstraintChanges>();

        public class RecipeMaterialCostConstraintChanges
        {
            /// <summary>
            /// Leaves MaterialCostConstraints null until it is assigned.
            /// </summary>
            public RecipeMaterialCostConstraintChanges() { }
            /// <summary>
            /// Chains to the parameterless constructor, then stores the given list reference
            /// itself.
            /// </summary>
            public RecipeMaterialCostConstraintChanges(int recipeId, List<MaterialCostConstraint> materialCostConstraints) : this()
            {
                RecipeId = recipeId;
                MaterialCostConstraints = materialCostConstraints;
            }

            public int RecipeId { get; set; }
            public List<MaterialCostConstraint> MaterialCostConstraints { get; set; }
        }
    }
}
