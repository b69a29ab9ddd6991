/*
 * Picks the first active workflow whose recipe conditions match a recipe, and assigns it to a
 * recipe that has no workflow yet, setting the recipe's starting status. The static matcher takes
 * the workflow list and the empty-value query mode as inputs. ApplyRecipeWorkflow supplies both,
 * from the server cache and from application settings.
 */
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.QueryDefinitions.PredicateMappers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Workflow;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers;

public class WorkflowHelper
{
    private readonly IBackendServices _services;
    private readonly ApplicationSettings _appSettings;

    public WorkflowHelper(IBackendServices backendService)
    {
        _services = backendService;
        _appSettings = new ApplicationSettings(backendService.ServerContext);
    }

    public static Workflow? GetApplicableWorkflow(Recipe recipe, List<Workflow> workflows, bool queryAsEmpty)
    {
        // List order decides ties: the first active workflow that matches wins.
        foreach (var workflow in workflows.Where(x => x.IsActive))
        {
            var filter = (RecipeWorkflowFilter)workflow.ConditionsFilter;

            // A customer id of -1 marks a general recipe. Customer-specific filters skip general
            // recipes, general filters skip customer recipes, and any other setting skips neither.
            if (filter.CustomerSpecificFilterName == RecipeCustomerSpecificFilter.CustomerSpecific.Name && recipe.CustomerId == -1 ||
                filter.CustomerSpecificFilterName == RecipeCustomerSpecificFilter.General.Name && recipe.CustomerId != -1)
                continue;

            var predicate = RecipeWorkflowFilterToPredicateMapper.ToPredicate(filter, queryAsEmpty);

            if (predicate(recipe).Value)
                return workflow;
        }

        return null;
    }

    public async Task ApplyRecipeWorkflow(Recipe recipe)
    {
        // A recipe that already has a workflow is left unchanged.
        if (!recipe.WorkflowId.HasValue)
        {
            var workflows = (await _services.DomainObjectServerCache.Cache<Workflow>()).ToList();
            var queryAsEmpty = _appSettings.QueryEmptyValues == BestmixQueryEmptyValuesAs.AsEmpty;

            var applicableWorkflow = GetApplicableWorkflow(recipe, workflows, queryAsEmpty);

            if (applicableWorkflow is not null)
            {
                recipe.WorkflowId = applicableWorkflow.Id;
                // The start status is that of the lowest-sequence step; a workflow without steps
                // starts at its final step status.
                recipe.StatusId = applicableWorkflow.WorkflowSteps.Any()
                    ? applicableWorkflow.WorkflowSteps.OrderBy(x => x.Sequence).FirstOrDefault()?.StatusId
                    : applicableWorkflow.WorkflowSettings.FinalStepStatusId;

                // The permission check runs after WorkflowId and StatusId are set, so it evaluates
                // the recipe with its new workflow and status. Without update permission the
                // status becomes -1, but the workflow id stays.
                var permission = await _services.SecurityManager.HasEntityPermission(recipe, EntityPermission.Update);

                //Remove the status if there is not permission
                if (!permission)
                    recipe.StatusId = -1;
            }
        }
    }
}
