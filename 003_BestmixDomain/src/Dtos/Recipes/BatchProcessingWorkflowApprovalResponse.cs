/*
 * Carries an entity creation log and a flag named for whether all recipes were processed.
 */
using Bestmix.Domain.FunctionArguments.PostProcessing;

namespace Bestmix.Domain.Dtos.Recipes
{
    public class BatchProcessingWorkflowApprovalResponse
    {
        public EntityCreationLog EntityCreationLog { get; set; }

        public bool AllRecipesProcessed { get; set; }
    }
}
