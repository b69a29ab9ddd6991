/*
 * Wizard page for choosing the existing user to copy into, reusing the generic select-entity view.
 * After base initialisation it keeps a typed reference to the shared UserCopyContext. On leaving
 * the page, it looks up the target user's entitlements by code and stores the plan code and
 * options on that context, where later pages of the wizard read them.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Users
{
    [UseViewFrom(typeof(SelectEntityToCopyToViewModel<,>))]
    public class SelectUserToCopyToViewModel : SelectEntityToCopyToViewModel<User, ListUser>
    {
        private UserCopyContext _userCopyContext;

        public UserCopyContext UserCopyContext
        {
            get { return _userCopyContext; }
            set
            {
                if (Equals(_userCopyContext, value)) return;
                _userCopyContext = value;
                OnPropertyChanged();
            }
        }

        public SelectUserToCopyToViewModel(UserCopyContext copyContext, ITabManager tabManager, Norrorel.Framework.DynamicQueries.NorrorelFilter<ListUser> entityFilter) : base(copyContext, tabManager, entityFilter)
        {
        }
        
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The `as` cast yields null if the context passed in is not a UserCopyContext.
            UserCopyContext = CopyContext as UserCopyContext;
        }

        public override async Task<bool> OnLeave(WizardPageDirection direction)
        {
            var result = await base.OnLeave(direction);
            // The lookup runs in either direction and regardless of the base result, using the
            // target's Code as a string argument.
            var functionResponse = await ExecuteFunction(ApiFunction.GetUserEntitlements, CopyContext.TargetEntity, new FunctionArgument().WithString(CopyContext.TargetEntity.Code));
            var user = functionResponse.Result.Json.FromJson<UserEntitlements>();
            // If deserialization gives null, the plan code and options already on the context are
            // left unchanged.
            if (user != null)
            {
                UserCopyContext.SubscriptionPlanCode = user.Entitlement;
                UserCopyContext.SubscriptionPlanOptions = user.Options;
            }
            // The base result alone decides whether the page may be left; the entitlement lookup
            // does not affect it.
            return result;
        }
    }


}
