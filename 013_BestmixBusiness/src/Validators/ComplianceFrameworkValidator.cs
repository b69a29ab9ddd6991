/*
 * Validates a ComplianceFramework with the default rules plus two query-filter rules, one on
 * SettingsFilter and one on ConditionsFilter. Both filters pass through the same two steps. The
 * filter group must first be complete, and then QueryDefinitionRightsHelper must confirm that the
 * current permissions allow the selected items, using the Recipe domain type. Each filter reports
 * its own token against its own property, so one filter can fail while the other passes.
 * BeforeValidate is raised from OnBeforeValidate so callers can see the entity at that step.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Security;
using Norrorel.Framework.Validation;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Business.Validators.QueryDefinitions.Helpers;
using System.Threading.Tasks;

namespace Bestmix.Business.Validators
{
	public class ComplianceFrameworkValidator : Validator<ComplianceFramework>
    {
        private readonly QueryDefinitionRightsHelper _queryDefinitionRightsHelper;
        public delegate void BeforeValidateEventHandler(object sender, ComplianceFramework entity);
        public event BeforeValidateEventHandler BeforeValidate;

        public ComplianceFrameworkValidator(ICanExecuteApiFunction canExecuteApiFunction, IListObjectCache listObjectCache, PermissionSet permissions) : base(canExecuteApiFunction)
        {
            // The helper holds the cache and permission set given here, so all rights checks for
            // this validator use these permissions.
            _queryDefinitionRightsHelper = new QueryDefinitionRightsHelper(listObjectCache, permissions);
            AddDefaultRules();
            AddRule(x => x.SettingsFilter, ValidateSettingsFilter);
            AddRule(x => x.ConditionsFilter, ValidateConditionsFilter);
        }

        protected override Task OnBeforeValidate(ComplianceFramework entity)
        {
            // The event is invoked synchronously before the completed task is returned, so handler
            // work finishes first.
            BeforeValidate?.Invoke(this, entity);
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Rights are checked against the Recipe domain type, whereas CompendiumRuleValidator
        /// checks the Product domain type.
        /// </summary>
        public async Task<bool> ValidateSelectedItemsRights(IFilterGroup filterGroup)
        {
            return await _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filterGroup, BestmixDomainType.Recipe);
        }

        private async Task<TokenWithParameters> ValidateSettingsFilter(ComplianceFramework complianceFramework)
        {
            // If the filter group is incomplete, this returns at once, so the rights check runs
            // only on a complete query.
            if (!ValidateFilterGroupIsComplete(complianceFramework?.SettingsFilter.FilterGroup))
                return new TokenWithParameters(BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete);

            if (!await ValidateSelectedItemsRights(complianceFramework?.SettingsFilter.FilterGroup))
                return new TokenWithParameters(BestmixToken.UiLabel_SaveComplianceFrameworkFilterEntitiesInsufficientRights);
            return null;
        }

        /// <summary>
        /// Mirrors ValidateSettingsFilter for the conditions filter and returns the same tokens,
        /// but reports them on the ConditionsFilter property.
        /// </summary>
        private async Task<TokenWithParameters> ValidateConditionsFilter(ComplianceFramework complianceFramework)
        {
            if (!ValidateFilterGroupIsComplete(complianceFramework?.ConditionsFilter.FilterGroup))
                return new TokenWithParameters(BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete);

            if (!await ValidateSelectedItemsRights(complianceFramework?.ConditionsFilter.FilterGroup))
                return new TokenWithParameters(BestmixToken.UiLabel_SaveComplianceFrameworkFilterEntitiesInsufficientRights);

            return null;
        }
        
        /// <summary>
        /// Delegates to QueryDefinitionCompleteHelper, so both filter rules share one completeness
        /// check.
        /// </summary>
        private bool ValidateFilterGroupIsComplete(IFilterGroup topLevelFilterGroup)
        {
            return QueryDefinitionCompleteHelper.ValidateFilterGroupIsComplete(topLevelFilterGroup);
        }
    }
}
