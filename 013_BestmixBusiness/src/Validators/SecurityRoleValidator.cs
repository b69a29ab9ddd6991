/*
 * Validates security roles with only the base validator's default rules, which the constructor
 * registers.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators;

public class SecurityRoleValidator : Validator<SecurityRole>
{
    public SecurityRoleValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddDefaultRules();
    }
}
