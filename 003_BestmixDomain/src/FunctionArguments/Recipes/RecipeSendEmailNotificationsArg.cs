/*
 * Settable property bag describing a recipe status change: site, animal type, display text, user,
 * old and new status ids, reason and workflow id. Nothing is required, so unset ints stay 0 and
 * unset strings stay null.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Recipes;

public class RecipeSendEmailNotificationsArg : CustomFunctionArgument
{
    public int RecipeSiteId { get; set; }
    public int RecipeAnimalTypeId { get; set; }
    public string RecipeDisplayValue { get; set; }
    public bool IsProceededWorkflowAction { get; set; }
    public string UserName { get; set; }
    public int OldStatusId { get; set; }
    public int NewStatusId { get; set; }
    public string ReasonForChange { get; set; }
    public int WorkflowId { get; set; }
}
