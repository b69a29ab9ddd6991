using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Domain;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Jaldatia.Business.Validators;
using Jaldatia.Domain.DomainObjects;
using Jaldatia.Domain.Helpers;
using Jaldatia.Domain.ListObjects;
using Jaldatia.Domain.TranslateTokens;

namespace Jaldatia.Business.Validators;

public class UserValidator : Validator<User>
{
    public UserValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddDefaultRules();

        // The user's Code must be a valid e-mail address, so an empty Code fails.
        AddRule(x => x.Code, x => ValidationHelper.IsEmailValid(x.Code), JaldatiaToken.ErrMsg_InvalidEmail);
        AddRule(x => x.Name, x => x.Name.IsNotNullOrEmpty(), NorrorelTranslateToken.RequiredValue);
    }
    
    /// <summary>
    /// For an inactive user the SubscriptionPlanCode rules are removed before validation runs, so
    /// that field is not checked.
    /// </summary>
    protected override Task OnBeforeValidate(User entity)
    {
        if (!entity.Active)
        {
            RemoveRules(x => x.SubscriptionPlanCode);
        }
            
        return Task.CompletedTask;
    }
}
