/*
 * Identifies the recipe whose workflow steps are wanted by its id, status, workflow, optional
 * creator and creation time. Values are set through an object initializer, and an unset
 * RecipeCreatedOn stays DateTime.MinValue.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Recipes
{
    public class RecipeGetWorkflowStepsArg : CustomFunctionArgument
    {
        public int RecipeId { get; set; }

        public int RecipeStatusId { get; set; }

        public int RecipeWorkflowId { get; set; }

        public int? RecipeCreatedByUserId { get; set; }

        public DateTime RecipeCreatedOn { get; set; }

        public RecipeGetWorkflowStepsArg()
        {
        }
    }
}
