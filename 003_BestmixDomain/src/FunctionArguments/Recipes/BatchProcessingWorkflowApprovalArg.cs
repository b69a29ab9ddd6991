/*
 * Bundles one batch approval action: its name, the recipe ids, the current status and workflow
 * ids, a reason for change and display strings keyed by int id. Only the full constructor exists,
 * so every value must be supplied at creation.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Recipes
{
    public class BatchProcessingWorkflowApprovalArg : CustomFunctionArgument
    {
        public BatchProcessingWorkflowApprovalArg(
            string batchApprovalActionName,
            List<int> recipeIds,
            int currentStatusId,
            int workFlowId,
            string reasonForChange,
            Dictionary<int, string> recipeDisplayValueById)
        {
            BatchApprovalActionName = batchApprovalActionName;
            RecipeIds = recipeIds;
            CurrentStatusId = currentStatusId;
            WorkFlowId = workFlowId;
            ReasonForChange = reasonForChange;
            RecipeDisplayValueById = recipeDisplayValueById;
        }

        public string BatchApprovalActionName { get; set; }

        public List<int> RecipeIds { get; set; }

        public int CurrentStatusId { get; set; }

        public int WorkFlowId { get; set; }

        public string ReasonForChange { get; set; }

        public Dictionary<int, string> RecipeDisplayValueById { get; set; }
    }
}
