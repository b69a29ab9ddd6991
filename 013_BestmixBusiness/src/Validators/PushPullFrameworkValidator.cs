/*
 * Validates a PushPullFramework's Filter: the query must be complete, and the given permissions
 * must allow the items selected in it. A rights helper is built once from the list cache and
 * permission set. The domain type given at construction is passed to every rights check.
 * Subscribers to BeforeValidate are called from OnBeforeValidate.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Security;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators.QueryDefinitions.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Business.Validators
{
    public class PushPullFrameworkValidator : Validator<PushPullFramework>
    {
        public delegate void BeforeValidateEventHandler(object sender, PushPullFramework entity);
        public event BeforeValidateEventHandler BeforeValidate;

        private readonly QueryDefinitionRightsHelper _queryDefinitionRightsHelper;
        private NorrorelDomainType _validatedType;

        public PushPullFrameworkValidator(ICanExecuteApiFunction canExecuteApiFunction, IListObjectCache listObjectCache, PermissionSet permissions, NorrorelDomainType validatedType) : base(canExecuteApiFunction)
        {
            _queryDefinitionRightsHelper = new QueryDefinitionRightsHelper(listObjectCache, permissions);
            _validatedType = validatedType;
            AddDefaultRules();

            AddRule(x => x.Filter, ValidateFilter);
        }

        /// <summary>
        /// Invokes BeforeValidate synchronously and returns an already completed task. With no
        /// subscriber it does nothing.
        /// </summary>
        protected override Task OnBeforeValidate(PushPullFramework entity)
        {
            BeforeValidate?.Invoke(this, entity);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The completeness check runs first, so only a complete filter reaches the async rights
        /// check. The token of the first failing check is returned.
        /// </summary>
        private async Task<TokenWithParameters?> ValidateFilter(PushPullFramework pushPullFramework)
        {
            if (!ValidateFilterGroupIsComplete(pushPullFramework?.Filter.FilterGroup))
            {
                return new TokenWithParameters(BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete);
            }

            if (!await ValidateSelectedItemsRights(pushPullFramework?.Filter.FilterGroup))
            {
                return new TokenWithParameters(BestmixToken.UiLabel_SavePushPullFrameworkFilterEntitiesInsufficientRights);
            }

            return null;
        }

        private bool ValidateFilterGroupIsComplete(IFilterGroup topLevelFilterGroup)
        {
            return QueryDefinitionCompleteHelper.ValidateFilterGroupIsComplete(topLevelFilterGroup);
        }

        /// <summary>
        /// Public so the same selected-item rights check can be run outside the Filter rule.
        /// </summary>
        public async Task<bool> ValidateSelectedItemsRights(IFilterGroup filterGroup)
        {
            return await _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filterGroup, _validatedType);
        }

        /// <summary>
        /// Runs the helper's ingredient rights check with the same validated type. It is not
        /// registered as a rule in the constructor, so callers invoke it directly.
        /// </summary>
        public async Task<bool> ValidateSelectedIngredientsRights(IFilterGroup filterGroup)
        {
            var hoi = await _queryDefinitionRightsHelper.ValidateSelectedIngredientsRights(filterGroup, _validatedType);
            return hoi;
        }
    }
}
