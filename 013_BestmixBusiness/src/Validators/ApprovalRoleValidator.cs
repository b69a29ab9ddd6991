/*
 * Validates approval roles. Besides the framework's default rules, it checks the role's filter
 * and, for recipe workflow roles, its users. Each rule returns a translation token describing the
 * failure, or null when the value passes. The filter is checked for completeness first, and only
 * then for the user's rights on the recipes it selects. The rights check uses a helper built from
 * the object cache and the permission set given to the constructor.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Business.Validators.QueryDefinitions.Helpers;
using Bestmix.Domain.Dtos.QueryDefinitions;
using QueryDefinitionRightsHelper = Bestmix.Business.Validators.QueryDefinitions.Helpers.QueryDefinitionRightsHelper;
using Norrorel.Framework.Security;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using System.Linq;

namespace Bestmix.Business.Validators
{
    public class ApprovalRoleValidator : Validator<ApprovalRole>
    {
        /// <summary>
        /// Raised synchronously from OnBeforeValidate with the entity being validated; with no
        /// subscriber, nothing happens.
        /// </summary>
        public delegate void BeforeValidateEventHandler(object sender, ApprovalRole entity);
        public event BeforeValidateEventHandler BeforeValidate;

        private readonly QueryDefinitionRightsHelper _queryDefinitionRightsHelper;

        public ApprovalRoleValidator(ICanExecuteApiFunction canExecuteApiFunction, IListObjectCache listObjectCache,
            PermissionSet permissions) : base(canExecuteApiFunction)
        {
            _queryDefinitionRightsHelper = new QueryDefinitionRightsHelper(listObjectCache, permissions);

            AddDefaultRules();

            AddRule(x => x.Filter, ValidateFilter);

            AddRule(x => x.ApprovalRoleUserValues, ValidateUsers);
        }

        protected override Task OnBeforeValidate(ApprovalRole entity)
        {
            BeforeValidate?.Invoke(this, entity);
            return Task.CompletedTask;
        }

        public bool ValidateFilterGroupIsComplete(IFilterGroup topLevelFilterGroup)
        {
            return QueryDefinitionCompleteHelper.ValidateFilterGroupIsComplete(topLevelFilterGroup);
        }

        public async Task<bool> ValidateSelectedItemsRights(IFilterGroup filterGroup)
        {
            return await _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filterGroup,
                BestmixDomainType.Recipe);
        }

        private async Task<TokenWithParameters> ValidateFilter(ApprovalRole approvalRole)
        {
            // The rights check is skipped when the query is incomplete, so at most one of the two
            // messages is returned.
            if (!ValidateFilterGroupIsComplete(approvalRole?.Filter.FilterGroup))
            {
                return new TokenWithParameters(BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete);
            }

            // Rights are checked against the recipe domain type.
            if (!await ValidateSelectedItemsRights(approvalRole?.Filter.FilterGroup))
            {
                return new TokenWithParameters(BestmixToken.UiLabel_SaveApprovalRoleFilterEntitiesInsufficientRights);
            }

            return null;
        }

        private TokenWithParameters ValidateUsers(ApprovalRole approvalRole)
        {
                // Only recipe workflow roles need users. The role passes when at least one user
                // value is not deleted, so a list holding only deleted entries fails just like an
                // empty one; other role types always pass.
                if (approvalRole.DomainSubTypeName == BestmixApprovalRoleType.RecipeWorkflowType.Name)
                {
                    if (approvalRole.ApprovalRoleUserValues.Count(x => !x.IsDeleted) == 0)
                        return new TokenWithParameters(BestmixToken.UILabel_CannotSaveApprovalRoleNoUserSelected);
                }

            return null;
        }

    }
}
