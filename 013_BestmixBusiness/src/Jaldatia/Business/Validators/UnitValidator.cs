using Norrorel.Framework.Validation;
using Jaldatia.Domain.DomainObjects;

namespace Jaldatia.Business.Validators;

public class UnitValidator : Validator<Unit>
{
    public UnitValidator(Norrorel.Framework.ApiInterfaces.ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddDefaultRules();
        // A zero factor is rejected, though negative factors pass this rule.
        AddRule(x => x.Factor, x => x.Factor != 0, Jaldatia.Domain.TranslateTokens.JaldatiaToken.ErrMsg_FactorCannotBeZero);
    }
}
