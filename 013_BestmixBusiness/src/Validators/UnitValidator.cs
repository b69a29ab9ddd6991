/*
 * Validates a unit with the base's default rules plus one check that its Factor is non-zero,
 * reported with the FactorCannotBeZero token.
 */
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators;

public class UnitValidator : Validator<Unit>
{
    public UnitValidator(Norrorel.Framework.ApiInterfaces.ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddDefaultRules();
        AddRule(x => x.Factor, x => x.Factor != 0, new Norrorel.Framework.Core.TokenWithParameters(Bestmix.Domain.TranslateTokens.BestmixToken.FactorCannotBeZero));
    }
}
