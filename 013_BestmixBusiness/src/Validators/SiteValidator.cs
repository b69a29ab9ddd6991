/*
 * Validates sites with the default rules plus the shared supplier rules, both added in the
 * constructor.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators;

public class SiteValidator : Validator<Site>
{
    public SiteValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddDefaultRules();
        this.AddSupplierRules();
    }
}
