/*
 * Validates a user: Code must be a valid email address and Name must be non-empty. For an inactive
 * user, the rules on SubscriptionPlanCode are dropped before validation runs.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators;

public class UserValidator : Validator<User>
{
    public UserValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddDefaultRules();

        // Unlike the supplier email rules, an empty Code is not let through; it must pass the
        // email check.
        AddRule(x => x.Code, x => ValidationHelper.IsEmailValid(x.Code), new TokenWithParameters(BestmixToken.ErrMsg_InvalidEmail));
        AddRule(x => x.Name, x => x.Name.IsNotNullOrEmpty(), new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
    }
    
    protected override Task OnBeforeValidate(User entity)
    {
        // Removal works on this validator's rule list, so an inactive user is not checked on
        // SubscriptionPlanCode. The hook itself does no asynchronous work.
        if (!entity.Active)
        {
            RemoveRules(x => x.SubscriptionPlanCode);
        }
            
        return Task.CompletedTask;
    }
}
