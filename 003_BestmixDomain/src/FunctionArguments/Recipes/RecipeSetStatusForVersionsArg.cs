/*
 * Input for moving a set of recipe versions to a target status. It carries the version ids to
 * update, the sub recipe ids already handled, a flag for whether sub recipe statuses change too,
 * the workflow id and a reason.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Recipes;

public class RecipeSetStatusForVersionsArg : CustomFunctionArgument
{
    public RecipeSetStatusForVersionsArg(List<int> recipeVersionIdsToUpdate, List<int> handledSubRecipeIds,
        int targetStatusId, bool changeSubRecipeStatus, int workflowId, string reasonForChange)
    {
        RecipeVersionIdsToUpdate = recipeVersionIdsToUpdate;
        HandledSubRecipeIds = handledSubRecipeIds;
        TargetStatusId = targetStatusId;
        ChangeSubRecipeStatus = changeSubRecipeStatus;
        WorkflowId = workflowId;
        ReasonForChange = reasonForChange;
    }

    public List<int> RecipeVersionIdsToUpdate { get; }
    public List<int> HandledSubRecipeIds { get; }
    public int TargetStatusId { get; }
    public bool ChangeSubRecipeStatus { get; }
    public int WorkflowId { get; }
    /// <summary>
    /// ReasonForChange is the only property with a setter, so the reason can be filled in or
    /// altered after the argument is built.
    /// </summary>
    public string ReasonForChange { get; set; }
}
