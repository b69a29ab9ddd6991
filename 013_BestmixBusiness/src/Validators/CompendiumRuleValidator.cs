/*
 * Validates a CompendiumRule with the default rules plus one rule on ConditionsFilter. That rule
 * first checks that the filter group is complete, then asks QueryDefinitionRightsHelper whether
 * the current permissions allow the selected items, using the Product domain type. Callers can
 * handle BeforeValidate to see the entity at the OnBeforeValidate step.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Security;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Business.Validators.QueryDefinitions.Helpers;
using System.Threading.Tasks;

namespace Bestmix.Business.Validators
{
	public class CompendiumRuleValidator : Validator<CompendiumRule>
    {
        private readonly QueryDefinitionRightsHelper _queryDefinitionRightsHelper;
        public delegate void BeforeValidateEventHandler(object sender, CompendiumRule compendiumRule);
        public event BeforeValidateEventHandler BeforeValidate;

        public CompendiumRuleValidator(ICanExecuteApiFunction canExecuteApiFunction, IListObjectCache listObjectCache, PermissionSet permissions) : base(canExecuteApiFunction)
        {
            // The helper is built once from the cache and permission set passed to the
            // constructor, so every rights check made by this validator uses those permissions.
            _queryDefinitionRightsHelper = new QueryDefinitionRightsHelper(listObjectCache, permissions);
            AddDefaultRules();
            AddRule(x => x.ConditionsFilter, ValidateFilter);
        }

        protected override Task OnBeforeValidate(CompendiumRule entity)
        {
            // Handlers run synchronously, so any work they do finishes before the completed task
            // is returned.
            BeforeValidate?.Invoke(this, entity);
            return Task.CompletedTask;
        }

        private async Task<TokenWithParameters> ValidateFilter(CompendiumRule compendiumRule)
        {
            // Completeness is checked first. An incomplete query returns the "not complete" token
            // and never reaches the rights lookup.
            if (!QueryDefinitionCompleteHelper.ValidateFilterGroupIsComplete(compendiumRule?.ConditionsFilter.FilterGroup))
                return new TokenWithParameters(BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete);

            if (!await ValidateSelectedItemsRights(compendiumRule?.ConditionsFilter.FilterGroup))
                return new TokenWithParameters(BestmixToken.UiLabel_SaveCompendiumRuleFilterEntitiesInsufficientRights);

            return null;
        }

        /// <summary>
        /// This is public and is also used by ValidateFilter; rights are checked against the
        /// Product domain type.
        /// </summary>
        public Task<bool> ValidateSelectedItemsRights(Domain.Dtos.QueryDefinitions.IFilterGroup filterGroup)
        {
            return _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filterGroup, BestmixDomainType.Product);
        }
    }
}
