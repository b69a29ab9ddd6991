/*
 * Builds the validation rules for Supplier objects: the constructor hands the API-permission check
 * to the base validator, then registers default and supplier rules.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators;

public class SupplierValidator : Validator<Supplier>
{
    public SupplierValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        // Default rules are added before the supplier-specific rules.
        AddDefaultRules();
        this.AddSupplierRules();
    }
}
