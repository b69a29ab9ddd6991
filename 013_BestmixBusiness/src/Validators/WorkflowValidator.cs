/*
 * Validates a workflow. Besides default rules, it requires valid steps, requires a final step
 * status that no more than one step uses, and checks the conditions filter for completeness and
 * for the caller's rights on its selected items. Unlike query definitions, rights are checked
 * against the single domain type given to the constructor rather than one derived from the filter
 * group. Each rule returns a translate token on failure or null on success.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Security;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators.QueryDefinitions.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Validators;

public class WorkflowValidator : Validator<Workflow>
{
    public delegate void BeforeValidateEventHandler(object sender, Workflow entity);

    private readonly QueryDefinitionRightsHelper _queryDefinitionRightsHelper;

    /// <summary>
    /// Domain type passed to every rights check; set in the constructor and not changed by this
    /// class afterwards.
    /// </summary>
    private NorrorelDomainType _validatedType;
    public WorkflowValidator(ICanExecuteApiFunction canExecuteApiFunction, IListObjectCache listObjectCache, PermissionSet permissions, NorrorelDomainType validatedType) : base(canExecuteApiFunction)
    {
        _queryDefinitionRightsHelper = new QueryDefinitionRightsHelper(listObjectCache, permissions);

        _validatedType = validatedType;
        AddDefaultRules(true);

        // Registered on IsStepsValid, so a workflow whose steps are not valid fails with
        // RequiredValue.
        AddRule(x => x.IsStepsValid, ValidateRejectStatus);
        AddRule(x => x.WorkflowSettings.FinalStepStatusId, ValidateFinalStepStatus);
        AddRule(x => x.ConditionsFilter, ValidateFilter);
    }

    public event BeforeValidateEventHandler BeforeValidate;
    private TokenWithParameters? ValidateRejectStatus(Workflow workflow)
    {
        if (!workflow.IsStepsValid)
        {
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        return null;
    }

    private TokenWithParameters? ValidateFinalStepStatus(Workflow workflow)
    {
        if (workflow.WorkflowSettings == null || !workflow.WorkflowSettings.FinalStepStatusId.HasValue)
        {
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        // Counts the steps that use the final status; zero or one match passes, while two steps
        // both carrying the final status id fail as NotUnique.
        if (workflow.WorkflowSteps.Where(x => x.StatusId == workflow.WorkflowSettings.FinalStepStatusId).Count() > 1)
        {
            return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
            
        }

        return null;
    }

    protected override Task OnBeforeValidate(Workflow entity)
    {
        BeforeValidate?.Invoke(this, entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Completeness is checked before rights, so an incomplete conditions filter reports only that
    /// message.
    /// </summary>
    private async Task<TokenWithParameters?> ValidateFilter(Workflow workflow)
    {
        if (!ValidateFilterGroupIsComplete(workflow?.ConditionsFilter.FilterGroup))
        {
            return new TokenWithParameters(BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete);
        }

        if (!await ValidateSelectedItemsRights(workflow?.ConditionsFilter.FilterGroup))
        {
            return new TokenWithParameters(BestmixToken.UiLabel_SaveWorkflowFilterEntitiesInsufficientRights);
        }

        return null;
    }

    private bool ValidateFilterGroupIsComplete(Domain.Dtos.QueryDefinitions.IFilterGroup topLevelFilterGroup)
    {
        return QueryDefinitionCompleteHelper.ValidateFilterGroupIsComplete(topLevelFilterGroup);
    }

    public async Task<bool> ValidateSelectedItemsRights(Domain.Dtos.QueryDefinitions.IFilterGroup filterGroup)
    {
        return await _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filterGroup, _validatedType);
    }

    /// <summary>
    /// Works like ValidateSelectedItemsRights but goes through the helper's ingredient-specific
    /// check; none of this class's own rules call it.
    /// </summary>
    public async Task<bool> ValidateSelectedIngredientsRights(Domain.Dtos.QueryDefinitions.IFilterGroup filterGroup)
    {
        return await _queryDefinitionRightsHelper.ValidateSelectedIngredientsRights(filterGroup, _validatedType);
    }
}
